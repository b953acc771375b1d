/*
 * Keeps a circular history of three signed pulse values and plots them as three bar strips.
 * AddSlotData writes into a ring buffer sized on load to the picture box width, one sample per
 * pixel column. RefreshGraph redraws the whole history, oldest first, into an off-screen bitmap
 * and copies it to the picture box. Load must run before either method, since it creates the
 * buffer, bitmap and drawing surface.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PoKeysDevice_DLL
{
    public partial class frmPEStatus : Form
    {
        public frmPEStatus()
        {
            InitializeComponent();
        }

        struct sSlot
        {
            public int x;
            public int y;
            public int z;
        }

        sSlot[] slots;
        int slotIndex;
        int historyLength;

        public void AddSlotData(int x, int y, int z)
        {

            // When bit 0x80 is set, the value becomes the negative of its low six bits, so 0x85
            // becomes -5; other values are stored unchanged.
            if ((x & 0x80) > 0) x = -(x & 0x3F);
            if ((y & 0x80) > 0) y = -(y & 0x3F);
            if ((z & 0x80) > 0) z = -(z & 0x3F);
            slots[slotIndex].x = x;
            slots[slotIndex].y = y;
            slots[slotIndex].z = z;
            slotIndex++;
            // Wrapping keeps slotIndex on the oldest sample once the buffer has filled.
            if (slotIndex >= historyLength) slotIndex = 0;
        }

        Bitmap temp;
        Graphics g;

        private void frmPEStatus_Load(object sender, EventArgs e)
        {
            historyLength = picPulses.Width;
            slots = new sSlot[historyLength];
            for (int i = 0; i < historyLength; i++)
            {
                slots[i] = new sSlot();
            }
            temp = new Bitmap(picPulses.Width, picPulses.Height);
            g = Graphics.FromImage(temp);
        }

        public void RefreshGraph()
        {
            // Drawing is skipped while Draw is unchecked, but AddSlotData still records samples.
            if (!chkDraw.Checked) return;
            int i;

            int start_x;
            int start_y;
            int start_z;

            Pen ax, ay, az;

            start_x = 0;
            // Adding offst puts the baselines at y 50, 150 and 250; each bar is two pixels per
            // unit, upward for positive values.
            start_y = 100;
            start_z = 200;

            int offst;
            offst = 50;

            g.Clear(Color.Black);

            ax = new Pen(Color.Blue);
            ay = new Pen(Color.Green);
            az = new Pen(Color.Red);

            g.DrawLine(Pens.Gray, new Point(0, start_x + offst), new Point(historyLength, start_x + offst));
            g.DrawLine(Pens.Gray, new Point(0, start_y + offst), new Point(historyLength, start_y + offst));
            g.DrawLine(Pens.Gray, new Point(0, start_z + offst), new Point(historyLength, start_z + offst));

            for (int offset = 0; offset < historyLength; offset++)
            {

                // Reading starts at slotIndex so the oldest sample lands in column 0; with 674
                // columns and slotIndex 10, column 664 reads slot 0.
                i = slotIndex + offset;
                if (i >= historyLength) i -= historyLength;
                g.DrawLine(ax, new Point(offset, start_x + offst - slots[i].x * 2), new Point(offset, start_x + offst));
                g.DrawLine(ay, new Point(offset, start_y + offst - slots[i].y * 2), new Point(offset, start_y + offst));
                g.DrawLine(az, new Point(offset, start_z + offst - slots[i].z * 2), new Point(offset, start_z + offst));
            }

            ax.Dispose();
            ay.Dispose();
            az.Dispose();

            using (Graphics screen = picPulses.CreateGraphics())
                screen.DrawImage(temp, new Point(0, 0));

        }
    }
}
