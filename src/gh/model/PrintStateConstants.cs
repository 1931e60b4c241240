/*
 * Integer codes for print states, numbered 1 to 16 without gaps. Each Zf code is its base code
 * plus one.
 */
namespace RenlaDex.gh.model
{
    public class PrintStateConstants
    {
        public const int PrintStateKd = 1;
        public const int PrintStateKdZf = 2;
        /// <summary>
        /// Qp has no Zf counterpart, so the base codes after it fall on even numbers.
        /// </summary>
        public const int PrintStateQp = 3;
        public const int PrintStateCz = 4;
        public const int PrintStateCzZf = 5;
        public const int PrintStateFk = 6;
        public const int PrintStateFkZf = 7;
        public const int PrintStateGhHs = 8;
        public const int PrintStateGhHsZf = 9;
        public const int PrintStateSz = 10;
        public const int PrintStateSzZf = 11;
        public const int PrintStateJs = 12;
        public const int PrintStateJsZf = 13;
        public const int PrintStateYf = 14;
        public const int PrintStateYfZf = 15;
        /// <summary>
        /// Tk, like Qp, has no Zf counterpart.
        /// </summary>
        public const int PrintStateTk = 16;
    }
}
