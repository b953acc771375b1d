using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using PoKeysDevice_DLL;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    public class PEStatusWindowTests
    {
        static T Field<T>(frmPEStatus form, string name) =>
            (T)typeof(frmPEStatus).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        [Fact]
        public void J34_RefreshGraph_DrawsTheNewestSampleOfEachAxisAtTheRightEdge()
        {
            using (var form = new frmPEStatus())
            {
                form.Show();
                Field<CheckBox>(form, "chkDraw").Checked = true;

                // x = 10 is drawn 20 pixels above its axis (y 50), 0x85 is -5 and drawn 10 pixels
                // below the Y axis (y 150), z = 3 is drawn 6 pixels above its axis (y 250).
                form.AddSlotData(10, 0x85, 3);
                form.RefreshGraph();

                Bitmap drawn = Field<Bitmap>(form, "temp");
                int newest = drawn.Width - 1;
                Assert.Equal(Color.Blue.ToArgb(), drawn.GetPixel(newest, 40).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), drawn.GetPixel(newest, 60).ToArgb());
                Assert.Equal(Color.Green.ToArgb(), drawn.GetPixel(newest, 155).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), drawn.GetPixel(newest, 145).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(newest, 247).ToArgb());
                // The older columns hold no sample: only the gray axis line is there.
                Assert.Equal(Color.Black.ToArgb(), drawn.GetPixel(newest - 1, 40).ToArgb());
                Assert.Equal(Color.Gray.ToArgb(), drawn.GetPixel(newest - 1, 50).ToArgb());
            }
        }
    }
}
