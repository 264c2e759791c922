/*
 * Three static text filters rewrite a chat message: two swap whole words through fixed
 * substitution tables, and a third expands backtick-prefixed shorthand into randomly chosen words.
 * They share no state, so each call depends only on its input, apart from the random choices in
 * the shorthand filter. All three read the input by space boundaries or by single characters, with
 * no tokenizing.
 */
using System;
using System.Text;

namespace Chatter
{
    public class Filters
    {
        /// <summary>
        /// Matches only words with a space on both sides, and unlike ComputeProperEnglish it adds
        /// no padding, so a word at the very start or end of Text is left unchanged.
        /// </summary>
        public static string ComputeElizabethan(string Text)
        {
            // Each Replace works on the result of the one before, but no replacement produces a
            // later search word, so the order does not change the output.
            return Text.Replace(" yours ", " thine ")
                       .Replace(" your ", " thy ")
                       .Replace(" you ", " thou ")
                       .Replace(" are ", " art ")
                       .Replace(" were ", " wert ")
                       .Replace(" is ", " doth be ")
                       .Replace(" was ", " didst be ");
        }

        public static string ComputeProperEnglish(string Text)
        {
            // The padding spaces let the first and last words match the space-delimited patterns,
            // so "u r teh best" becomes " you are the best ".
            StringBuilder NewText = new StringBuilder(" " + Text + " ");

            NewText.Replace(" u ", " you ");
            NewText.Replace(" r ", " are ");
            NewText.Replace(" m ", " am ");
            NewText.Replace(" y ", " why ");
            NewText.Replace(" wut ", " what ");
            NewText.Replace(" wat ", " what ");
            NewText.Replace(" teh ", " the ");

            //cap starting letter
            if (NewText.Length > 1 && Char.IsLower(NewText[1]))
            {
                // Index 1 is the first character of the original text because of the leading pad,
                // so " you are the best " becomes " You are the best ".
                NewText[1] = Char.ToUpper(NewText[1]);
            }

            // Trim strips the padding and also any leading or trailing whitespace the caller
            // passed in.
            return NewText.ToString().Trim();
        }

        /// <summary>
        /// A backtick switches to macro mode. Plain characters are copied until then. In macro mode
        /// p, n and g each append a random word with a trailing space, and the mode stays on until
        /// a space or a second backtick. For example "a `pn b" gives something like "a nifty bad
        /// b". A macro still open at the end of the text adds nothing more.
        /// </summary>
        public static string ComputeShorthand(string Text)
        {
            StringBuilder NewText = new StringBuilder();
            // Created on every call, so consecutive calls draw from separately seeded sequences.
            Random Random = new Random();
            bool NextSkip = false;

            foreach (char c in Text)
            {
                if (NextSkip)
                {
                    switch (c)
                    {
                        // The space that closes a macro is dropped, because each expanded word
                        // already ends with a space.
                        case ' ':
                            //macro complete
                            NextSkip = false;

                            continue; //skip

                        case ',':
                        case '.':
                            // Overwrites the last character, usually the trailing space of an
                            // expanded word, so "`p." turns "good " into "good.".
                            if(NewText.Length>0) NewText[NewText.Length-1]=c;

                            continue;

                        case '-':
                        case 'o':
                            continue; //skip

                        // A doubled backtick gives a literal backtick; the break leads to the line
                        // below that ends macro mode.
                        case '`':
                            NewText.Append('`');
                            break;
                        case 'p':
                            // Next has an exclusive upper bound, so 0 to 5 picks one of the six
                            // words.
                            switch (Random.Next(0, 6))
                            {
                                case 0:
                                    NewText.Append("good ");
                                    break;
                                case 1:
                                    NewText.Append("great ");
                                    break;
                                case 2:
                                    NewText.Append("stupendous ");
                                    break;
                                case 3:
                                    NewText.Append("wonderful ");
                                    break;
                                case 4:
                                    NewText.Append("super ");
                                    break;
                                case 5:
                                    NewText.Append("nifty ");
                                    break;
                            }
                            continue;
                        case 'n':
                            switch (Random.Next(0, 5))
                            {
                                case 0:
                                    NewText.Append("bad ");
                                    break;
                                case 1:
                                    NewText.Append("terrible ");
                                    break;
                                case 2:
                                    NewText.Append("horrible ");
                                    break;
                                case 3:
                                    NewText.Append("tragic ");
                                    break;
                                case 4:
                                    NewText.Append("unfortunate ");
                                    break;
                            }
                            continue;
                        case 'g':
                            switch (Random.Next(0, 4))
                            {
                                case 0:
                                    NewText.Append("Greetings ");
                                    break;
                                case 1:
                                    NewText.Append("Salutations ");
                                    break;
                                case 2:
                                    NewText.Append("Hello ");
                                    break;
                                case 3:
                                    NewText.Append("Hey ");
                                    break;
                            }
                            continue;
                        // Any other character inside a macro is discarded, and the macro stays
                        // open.
                        default:
                            continue;
                    }

                    //macro complete
                    NextSkip = false;
                }
                else
                {
                    switch (c)
                    {
                        case '`':
                            NextSkip = true;
                            break;
                        default:
                            NewText.Append(c);
                            break;
                    }
                }
            }

            return NewText.ToString();
        }
    }
}
