// Replacement for the NetIrc2 library: a small IRC client written from Chatter's calls.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace NetIrc2
{
	// IRC text, held as the bytes sent on the wire (UTF-8).
	[TypeConverter(typeof(IrcStringConverter))]
	public sealed class IrcString
	{
		public static readonly IrcString Empty = new IrcString(new byte[0]);

		internal IrcString(byte[] bytes)
		{
			Bytes = bytes;
		}

		internal byte[] Bytes { get; private set; }

		public bool StartsWith(IrcString value)
		{
			if (value.Bytes.Length > Bytes.Length)
			{
				return false;
			}
			for (int i = 0; i < value.Bytes.Length; i++)
			{
				if (Bytes[i] != value.Bytes[i])
				{
					return false;
				}
			}
			return true;
		}

		public override string ToString()
		{
			return Encoding.UTF8.GetString(Bytes);
		}

		public override bool Equals(object obj)
		{
			IrcString other = obj as IrcString;
			return other != null && other.Bytes.Length == Bytes.Length && StartsWith(other);
		}

		public override int GetHashCode()
		{
			int hash = 17;
			foreach (byte b in Bytes)
			{
				hash = hash * 31 + b;
			}
			return hash;
		}

		public static bool operator ==(IrcString a, IrcString b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(IrcString a, IrcString b)
		{
			return !(a == b);
		}

		public static implicit operator IrcString(string text)
		{
			return text == null ? null : new IrcString(Encoding.UTF8.GetBytes(text));
		}

		public static explicit operator string(IrcString text)
		{
			return ReferenceEquals(text, null) ? null : text.ToString();
		}
	}

	// Lets resources and designers store an IrcString as plain text.
	internal sealed class IrcStringConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			return text != null ? (IrcString)text : base.ConvertFrom(context, culture, value);
		}
	}
}
