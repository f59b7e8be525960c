/*
 * Extends Entry with SelectAllOnFocus (default false) and CursorColor (default blue), both plain
 * stored values that nothing in this class reads, and a SelectAll method that selects the entry's
 * whole text.
 */
using Xamarin.Forms;

namespace FiscalNetMd.CustomControls
{
    /// <summary>
    /// A Xamarin.Forms entry with a select-all option and a cursor color
    /// </summary>
    public class CustomEntry : Entry
    {

        public bool SelectAllOnFocus
        {
            get => selectAll;
            set
            {
                selectAll = value;

            }
        }

        public Color CursorColor
        {
            get => col;
            set
            {
                col = value;

            }
        }

        private bool selectAll ;
        private Color col = Color.Blue;

        public void SelectAll()
        {
          
            var textLength = base.Text.Length;

            // The cursor is moved to 0 first, so the selection length runs from the start and
            // covers the full text.
            base.CursorPosition = 0;
            base.SelectionLength = textLength;
            if (base.SelectionLength == 0)
            {
                base.CursorPosition = 0;
                base.SelectionLength = textLength;
            }
        }

      

    }
}
