using System.Drawing;
using System.Windows.Forms;

namespace Drarotro.Hesiod.UI.PageHeader
{
    public partial class HesiodPageHeader : UserControl
    {
        private bool bHasDetails;

        public HesiodPageHeader()
        {
            InitializeComponent();
            HeaderDescription1.Text = "";
            HeaderImage1.Image = null;
            // True matches the designer height of 110, so no resize is needed here.
            bHasDetails = true;
        }

        public bool HasDetails
        {
            get
            {
                return bHasDetails;
            }
            set
            {
                // Width is kept. At height 55 the image (y 68) and description (y 80) fall outside
                // the control and are cut off.
                Size = new Size(Width, (value) ? 110 : 55);
                bHasDetails = value;
            }
        }

        public Image HeaderImage
        {
            get
            {
                return HeaderImage1.Image;
            }
            set
            {
                HeaderImage1.Image = value;
                // On null, the description moves to the image's x position and the image is
                // hidden. A non-null image after that shows it again, with the description back
                // after it (the designer's gap of 7).
                if (value == null)
                {
                    HeaderDescription1.Left = HeaderImage1.Left;
                    HeaderImage1.Visible = false;
                }
                else if (HeaderDescription1.Left == HeaderImage1.Left)
                {
                    HeaderDescription1.Left = HeaderImage1.Right + 7;
                    HeaderImage1.Visible = true;
                }
            }
        }

        public string HeaderDescription
        {
            get
            {
                return HeaderDescription1.Text;
            }
            set
            {
                HeaderDescription1.Text = value;
            }
        }
    }
}
