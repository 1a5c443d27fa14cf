/*
 * Reads the first frame of one video, finds a face there with a Haar cascade and keeps it as a
 * grayscale crop. Each frame of a second video is then searched for a face, and that crop is
 * compared pixel by pixel with the reference face resized to match. Differing areas are outlined
 * in red on the full frame, which is saved as a numbered PNG. The static faceRect is shared: each
 * ExtractFace call overwrites it, and contour drawing reads it for the current frame.
 */
using System;
using System.IO;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using System.Drawing;

class Program
{
    static Rectangle faceRect;

    static void Main(string[] args)
    {
        // Arguments are positional (input video, target video, output directory), and each missing
        // one falls back to a fixed default.
        string inputVideoPath = args.Length > 0 ? args[0] : "C:\\Users\\usuario\\Desktop\\Proyecto2rostro\\video.mp4";
        string targetVideoPath = args.Length > 1 ? args[1] : "C:\\Users\\usuario\\Desktop\\Proyecto2rostro\\video2.mp4";
        
        string outputDirectory = args.Length > 2 ? args[2] : "C:\\Users\\usuario\\Desktop\\Proyecto2diferencias\\";
        
        Image<Bgr, byte> referenceFrame = ProcessVideo(inputVideoPath);

        Image<Gray, byte> extractedFace = ExtractFace(referenceFrame);

        ProcessAndMarkDifferences(targetVideoPath, extractedFace, outputDirectory);

        Console.WriteLine("Proceso completado.");
        Console.ReadKey();
    }
    private static Image<Bgr, byte> ProcessVideo(string videoPath)
    {
        VideoCapture capture = new VideoCapture(videoPath);
        if (!capture.IsOpened)
        {
            Console.WriteLine("No se puede abrir el video.");
            Environment.Exit(1);
        }

        Mat frame = new Mat();
        capture.Read(frame);
        Image<Bgr, byte> image = frame.ToImage<Bgr, byte>();

        // This detection only checks the frame; the process exits with code 1 when the first frame
        // has no face.
        Image<Gray, byte> referenceFace = ExtractFace(image);
        if (referenceFace == null)
            Environment.Exit(1);

        return image;
    }

    private static Image<Gray, byte> ExtractFace(Image<Bgr, byte> frame)
    {
        CascadeClassifier faceDetector = new CascadeClassifier("haarcascade_frontalface_default.xml");
        // Detection runs on a grayscale copy with a scale step of 1.1 and needs 3 neighbouring
        // hits per face.
        Rectangle[] faces = faceDetector.DetectMultiScale(frame.Convert<Gray, byte>().Clone(), 1.1, 3);
        if (faces.Length > 0)
        {
            // When several faces are found, only the first rectangle is used.
            faceRect = faces[0];
            Image<Gray, byte> face = frame.Copy(faceRect).Convert<Gray, byte>().Clone();
            return face;
        }
        else
        {
            Console.WriteLine("No se detectaron caras en el fotograma.");
            return null;
        }
    }

    private static void ProcessAndMarkDifferences(string videoPath, Image<Gray, byte> referenceFace, string outputDirectory)
    {
        VideoCapture capture = new VideoCapture(videoPath);
        Directory.CreateDirectory(outputDirectory);
        int frameCount = 1;
        while (true)
        {
            Mat frame = new Mat();
            capture.Read(frame);
            if (frame.IsEmpty)
                break;

            Image<Bgr, byte> frameImage = frame.ToImage<Bgr, byte>();
            Image<Gray, byte> extractedFace = ExtractFace(frameImage);
            // Frames without a face are not saved and do not advance frameCount, so file numbers
            // count saved frames, not positions in the video.
            if (extractedFace == null)
                continue;

            // Resizing to the current crop lets AbsDiff compare images of equal size; a 120x120
            // reference against a 90x95 crop becomes 90x95.
            Image<Gray, byte> resizedReferenceFace = referenceFace.Resize(extractedFace.Width, extractedFace.Height, Inter.Linear);

            Image<Bgr, byte> referenceFaceColor = resizedReferenceFace.Convert<Bgr, byte>();
            
            Image<Gray, byte> difference = extractedFace.AbsDiff(referenceFaceColor.Convert<Gray, byte>());
            // Pixels differing by more than 30 become 255 and the rest become 0, leaving a mask of
            // changed areas.
            difference._ThresholdBinary(new Gray(30), new Gray(255));

            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
            // The offset moves contour points from crop coordinates to frame coordinates, using
            // the face position just found in this frame.
            CvInvoke.FindContours(difference, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple, faceRect.Location);

            // Index -1 draws every contour, in red (BGR order) with thickness 5.
            CvInvoke.DrawContours(frameImage, contours, -1, new MCvScalar(0, 0, 255), 5);

            string outputPath = Path.Combine(outputDirectory, $"marked_frame_{frameCount}.png");
            frameImage.Save(outputPath);
            Console.WriteLine("Imagen marcada creada: " + outputPath);
            frameCount++;
        }

        Console.WriteLine("Proceso de marcado de diferencias completado. Imágenes marcadas guardadas en " + outputDirectory + ".");
    }
}
