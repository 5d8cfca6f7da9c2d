using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading.Tasks;
using QuadaZo;
using Xunit;

public class InferenceTests
{
    static Bitmap Frame()
    {
        var frame = new Bitmap(64, 48);
        using (Graphics g = Graphics.FromImage(frame))
        {
            g.Clear(Color.DarkGreen);
            g.FillRectangle(Brushes.Red, 10, 12, 8, 8);
            // A hollow red outline fills little of its box, so it scores low.
            g.DrawRectangle(Pens.Red, 40, 20, 15, 15);
        }
        return frame;
    }

    [Fact]
    public async Task StandInDetectorFindsTheRedSquare()
    {
        using (var detector = new Inference())
        using (Bitmap frame = Frame())
        {
            await detector.Start();
            Assert.Equal("CPU · Processador (stand-in)", detector.BackendDescription);
            Target found = Assert.Single((await detector.Detect(frame, .9F)));
            Assert.Equal(new RectangleF(10, 12, 8, 8), found.Box);
            Assert.Equal(2, (await detector.DetectLive(frame, .1F, 24, .4F, found.Box)).Count);
            Assert.Single((await detector.DetectFocused(frame, .1F, 24, .4F, 0, false, new RectangleF(30, 10, 34, 38))));
        }
    }

    [Fact]
    public async Task DeadDetectorFailsTheNextCallAndStartsAgain()
    {
        using (var detector = new Inference())
        using (Bitmap frame = Frame())
        {
            await detector.Start();
            var process = (Process)typeof(Inference).GetField("proc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(detector);
            process.Kill(); process.WaitForExit();
            await Assert.ThrowsAnyAsync<Exception>(() => detector.Detect(frame, .5F));
            await Assert.ThrowsAnyAsync<Exception>(() => detector.Detect(frame, .5F));
            await detector.Start();
            Assert.Single((await detector.Detect(frame, .9F)));
        }
    }

    [Fact]
    public void RecordsWithoutABoxAreDropped()
    {
        Assert.Null(Target.FromRecord(null));
        Assert.Null(Target.FromRecord(new float[] { 1, 2, 3, 4 }));
        Assert.Null(Target.FromRecord(new float[] { 1, 2, 0, 4, .9F }));
        Assert.Equal(.9F, Target.FromRecord(new float[] { 1, 2, 3, 4, .9F }).Confidence);
    }
}
