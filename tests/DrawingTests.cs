using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The drawing editor, through the host's scene 1 (pixels read back from the saved PNGs).</summary>
    public class DrawingTests
    {
        // After the first start's corpus install, a comic's first frame is drawn over (DRAW), then a
        // new 200x150 image is drawn; drags are relative to the drawing's centre, pixel (100, 75) of
        // the new image at zoom 1.
        const string Commands = @"wait 6
type UserCreator/InputName Ana
click UserCreator/CGU
click UserCreator/CreateButton
wait 0.5
click NewProjectButton
type ProjectNameInput BD
click CreateProjectButton
click LongButton
wait 1
click WAFFLE
click ChooseButton
wait 0.5
click Footer/Next/Button
click Footer/Next/Button
click PageGenerator
wait 2
click CloseEmptyState
key leftarrow
wait 0.5
# the focused frame drawn over, saved on quitting
click DRAW
wait 1
click PenTool
drag BrushSize -99 0 -99 0
drag Drawing -50 0 50 0
click DrawQuit
click SaveAndQuit
wait 1
print Page(Clone)
click NewDrawingButton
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
# a red line at zoom 2, then squares A (x 20..60) and B (x 140..180), y 15..55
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
# A filled (its red preview turned blue), B cut, a line erased, the red picked, two strokes undone
click BucketTool
drag Drawing -60 -40 -60 -40
call DrawColorPicker ColorPicker.set_CurrentColor #0000FF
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
# a stroke after the save, then quit without saving
drag Drawing -95 60 95 60
click DrawQuit
click QuitWithoutSaving
wait 1
";

        [Fact]
        public void FrameAndNewImageAreDrawnFilledCutErasedUndoneSavedAndQuitWithoutSaving()
        {
            var home = HostRun.NewHome();
            var output = HostRun.Run(home, Commands);
            Assert.DoesNotContain("at PELVOTIX.Drawings.", output);                         // no editor step threw
            Assert.Contains("AssetItem(Clone)", output.Split("> print Page(Clone)")[1]); // the frame holds the drawing
            Assert.Contains("drawColor=RGBA(1.000, 0.000, 0.000, 1.000)", output); // eyedropper on the red line
            var images = Directory.GetFiles(home, "*.png", SearchOption.AllDirectories).Where(f => f.Contains("LocalAssets")).Select(f =>
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(File.ReadAllBytes(f));
                return t;
            }).ToList();
            Assert.Equal(2, images.Count);
            var frame = images.Single(t => t.width != 200);   // the frame's drawing: a stroke across its centre
            Assert.Equal(255, ((Color32)frame.GetPixel(frame.width / 2, frame.height / 2)).a);
            Assert.Equal(0, ((Color32)frame.GetPixel(frame.width / 2, frame.height / 2 + 30)).a);
            var image = images.Single(t => t.width == 200);
            Assert.Equal(150, image.height);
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
