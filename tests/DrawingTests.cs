using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>J13: the drawing editor, through the host's scene 1 (pixels read back from the saved PNG).</summary>
    public class DrawingTests
    {
        // Drawing's centre is pixel (100, 75) of the 200x150 image at zoom 1; drags are relative to it.
        const string Commands = @"click NewDrawingButton
type DimensionSelector(Clone)/Width 200
type DimensionSelector(Clone)/Height 150
click DimensionSelector(Clone)/Confirm
wait 1
call DrawColorPicker ColorPicker.set_CurrentColor #FF0000
click PenTool
drag BrushSize -99 0 -99 0
click DrawZoomIn
click DrawZoomIn
click DrawZoomIn
click DrawZoomIn
drag Drawing -100 0 100 0
click DrawZoomOut
click DrawZoomOut
click DrawZoomOut
click DrawZoomOut
drag Drawing -90 -60 -30 -60
drag Drawing -40 -70 -40 -10
drag Drawing -30 -20 -90 -20
drag Drawing -80 -10 -80 -70
drag Drawing 30 -60 90 -60
drag Drawing 80 -70 80 -10
drag Drawing 90 -20 30 -20
drag Drawing 40 -10 40 -70
call DrawColorPicker ColorPicker.set_CurrentColor #0000FF
click BucketTool
drag Drawing -60 -40 -60 -40
click ConfirmWandButton
click WandTool
drag Drawing 60 -40 60 -40
click ConfirmWandButton
click EraserTool
drag Drawing -50 45 50 45
click EyeDropperTool
drag Drawing 0 0 0 0
print DrawProperties
click PenTool
drag Drawing 85 50 85 -5
drag Drawing -95 30 95 30
click DrawUndo
click DrawUndo
click DrawSave
drag Drawing -95 60 95 60
click DrawQuit
click QuitWithoutSaving
wait 1
";

        [Fact]
        public void NewImageIsDrawnFilledCutErasedUndoneSavedAndQuitWithoutSaving()
        {
            var home = HostRun.NewHome();
            var output = HostRun.Run(home, string.Format(UsersTests.User, "Ana") + string.Format(UsersTests.Project, "BD", "Free") + Commands);
            Assert.Contains("drawColor=RGBA(1.000, 0.000, 0.000, 1.000)", output); // eyedropper on the red line
            var png = Directory.GetFiles(home, "*.png", SearchOption.AllDirectories).Single(f => f.Contains("LocalAssets"));
            var image = new Texture2D(2, 2);
            image.LoadImage(File.ReadAllBytes(png));
            Assert.Equal((200, 150), (image.width, image.height));
            Color32 At(int x, int y) => image.GetPixel(x, y);
            Color32 red = Color.red, blue = new Color(0, 0, 1), white = Color.white;
            Assert.Equal(red, At(100, 75));      // pen stroke drawn at zoom 2
            Assert.Equal(white, At(100, 85));    // beside it
            Assert.Equal(white, At(30, 75));     // before its start
            Assert.Equal(blue, At(40, 35));      // bucket inside square A
            Assert.Equal(white, At(10, 35));     // outside it
            Assert.Equal(0, At(160, 35).a);      // wand cut inside square B
            Assert.Equal(white, At(190, 35));    // outside it
            Assert.Equal(0, At(100, 120).a);     // eraser
            Assert.Equal(white, At(100, 100));
            Assert.Equal(white, At(185, 100));   // first undone stroke
            Assert.Equal(white, At(100, 105));   // second undone stroke
            Assert.Equal(white, At(100, 135));   // drawn after the save, quit without saving
        }
    }
}
