/*
 * Runs the built program as a separate dotnet process on videos drawn here with OpenCvSharp, then
 * checks its exit code, what it prints and the PNG files it writes. xUnit makes a new instance for
 * each test, so each test gets its own temp folder, which holds the inputs and is also passed as
 * the output folder. The face, the blank frame and any extra dark patch are drawn at known pixels,
 * so the assertions can name exact coordinates.
 */
using System.Diagnostics;
using System.IO;
using OpenCvSharp;
using Xunit;

public class ProgramTests
{
    readonly string folder = Directory.CreateTempSubdirectory().FullName;

    // Three frames: a face (a light ellipse, two dark eyes) with darkParts, a blank one, that face again.
    string Video(string name, params Rect[] darkParts)
    {
        string path = Path.Combine(folder, name);
        using var writer = new VideoWriter(path, FourCC.MJPG, 5, new Size(200, 200));
        var frame = new Mat(200, 200, MatType.CV_8UC3, Scalar.All(90));
        var blank = frame.Clone();
        Cv2.Ellipse(frame, new RotatedRect(new(100, 100), new(120, 160), 0), Scalar.All(220), -1);
        // The ellipse spans x 40 to 160 and y 20 to 180, so both eyes lie inside it.
        foreach (Rect part in (Rect[])[new(68, 75, 20, 20), new(112, 75, 20, 20), .. darkParts]) Cv2.Rectangle(frame, part, Scalar.All(30), -1);
        for (int i = 0; i < 3; i++) writer.Write(i == 1 ? blank : frame);
        return path;
    }

    static (int ExitCode, string Output) Run(params string[] args)
    {
        using var process = Process.Start(new ProcessStartInfo("dotnet", ["proyecto2.dll", .. args]) { RedirectStandardInput = true, RedirectStandardOutput = true });
        // Standard output is read to the end before waiting, so a full pipe cannot block the child
        // while this process waits for it to exit.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    [Fact]
    public void MarksWhereEachTargetFrameDiffersFromTheReferenceFace()
    {
        // The target adds a mouth over x 85 to 115 and y 125 to 140 that the reference lacks.
        string printed = Run(Video("ref.avi"), Video("target.avi", new Rect(85, 125, 30, 15)), folder).Output;
        var red = new Vec3b(0, 0, 255);
        for (int n = 1; n <= 2; n++)
        {
            string path = Path.Combine(folder, $"marked_frame_{n}.png");
            Assert.Contains("Imagen marcada creada: " + path, printed);
            using var marked = Cv2.ImRead(path);
            // At takes the row first, so this pixel is row 132 and column 85, on the mouth's left
            // edge.
            Assert.Equal(red, marked.At<Vec3b>(132, 85)); // the added mouth's edge
            // Column 20 is outside the ellipse, whose left edge is at x 40.
            Assert.NotEqual(red, marked.At<Vec3b>(100, 20)); // beside the face
        }
        Assert.Contains("Proceso completado.", printed);
    }

    [Theory]
    [InlineData(false, "No se puede abrir el video.")]
    [InlineData(true, "No se detectaron caras en el fotograma.")]
    public void StopsWithItsOwnMessage(bool exists, string message)
    {
        // A dark patch over all 200 by 200 pixels hides the face, and the same file is used as
        // both reference and target.
        string reference = exists ? Video("dark.avi", new Rect(0, 0, 200, 200)) : "missing.avi";
        // The whole output must be exactly this one line, and the exit code must be 1.
        Assert.Equal((1, message + "\n"), Run(reference, reference, folder));
    }
}
