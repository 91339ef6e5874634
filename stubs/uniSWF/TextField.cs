// Stand-in for the Flash player plug-in (pumpkin.text): text fields with a placeholder font. Not the real plug-in.
using pumpkin.display;

namespace pumpkin.text
{
    public class TextField : DisplayObject
    {
        private string fieldText = "";
        private readonly TextFormat format = new TextFormat();

        public string text
        {
            get { return fieldText; }
            set { fieldText = value ?? ""; }
        }

        public TextFormat textFormat
        {
            get { return format; }
        }

        // The font is missing: every character has the same placeholder width.
        public Glyph getGlyph(char c)
        {
            return new Glyph();
        }
    }

    public class TextFormat
    {
        public float letterSpacing;
    }

    public class Glyph
    {
        public float charWidth = 10;
    }
}
