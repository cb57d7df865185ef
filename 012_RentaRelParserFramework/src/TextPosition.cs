/*
 * A point in the source text made of an absolute offset, a zero-based line stored internally and
 * shown one-based, and a character column. CompareTo, Equals, First and Last use only line and
 * column, never the offset. Empty is all -1, so its Line reads 0, and IsEmpty tests the raw line.
 */
namespace RentaRel.ParserFramework
{
    public class TextPosition
    {
        private readonly int _line;

        /// <summary>
        /// e.g. a stored 0 reads 1, and the empty marker -1 reads 0.
        /// </summary>
        public int Line => _line + 1;

        public int Character { get; private set; }

        public int Offset { get; private set; }


        public bool IsEmpty()
        {
            return _line == -1;
        }

        public int CompareTo(TextPosition value)
        {
            if (value.Line == Line)
            {
                if (value.Character == Character)
                    return 0;

                if (value.Character > Character)
                    return 1;

                return -1;
            }

            if (value.Line > Line)
                return 1;

            return -1;
        }

        public bool Equals(TextPosition value)
        {
            return ((value.Line == Line) && (value.Character == Character));
        }

        public static TextPosition First(TextPosition position1, TextPosition position2)
        {
            // On equal positions position1 is returned.
            if (position1.Line == position2.Line)
            {
                return position1.Character > position2.Character ? position2 : position1;
            }
            else if (position1.Line > position2.Line)
            {
                return position2;
            }
            else
                return position1;
        }

        public static TextPosition Last(TextPosition position1, TextPosition position2)
        {
            // On equal positions position2 is returned.
            if (position1.Line == position2.Line)
            {
                return position1.Character > position2.Character ? position1 : position2;
            }
            if (position1.Line > position2.Line)
            {
                return position1;
            }
            return position2;
        }

        public static TextPosition Empty()
        {
            return new TextPosition(-1, -1, -1);
        }

        public static TextPosition Zero()
        {
            return new TextPosition(0, 0, 0);
        }

        public TextPosition(int offset, int line, int character)
        {
            Offset = offset;
            _line = line;
            Character = character;
        }

        public TextPosition Clone()
        {
            // Passes the raw stored line so that the clone's Line matches.
            return new TextPosition(Offset, _line, Character);
        }
    }
}
