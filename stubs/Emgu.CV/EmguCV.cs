// Stand-in for Emgu CV (no registry here serves it): what Program.cs calls, handed on to OpenCvSharp.
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV.Structure
{
    public struct Bgr { }
    public record struct Gray(double Intensity);
    public record struct MCvScalar(double V0, double V1, double V2);
}

namespace Emgu.CV.CvEnum
{
    public enum Inter { Linear = 1 }
    public enum RetrType { List = 1 }
    public enum ChainApproxMethod { ChainApproxSimple = 2 }
}

namespace Emgu.CV.Util
{
    public class VectorOfVectorOfPoint { public Cv.Point[][] Points; }
}

namespace Emgu.CV
{
    public class Mat : Cv.Mat
    {
        public bool IsEmpty => Empty();
        public Image<TColor, TDepth> ToImage<TColor, TDepth>() => new(Clone());
    }

    public class VideoCapture : Cv.VideoCapture
    {
        public VideoCapture(string fileName) : base(fileName) { }
        public new bool IsOpened => base.IsOpened();
    }

    public class CascadeClassifier : Cv.CascadeClassifier
    {
        public CascadeClassifier(string fileName) : base(fileName) { }
        public Rectangle[] DetectMultiScale(Image<Gray, byte> image, double scaleFactor, int minNeighbors) =>
            System.Array.ConvertAll(base.DetectMultiScale(image, scaleFactor, minNeighbors), r => new Rectangle(r.X, r.Y, r.Width, r.Height));
    }

    public class Image<TColor, TDepth>(Cv.Mat mat) : Cv.Mat(mat)
    {
        /// <summary>
        /// Both type arguments are ignored here: a one-channel image becomes BGR and any other
        /// becomes gray, at unchanged depth, whereas Emgu CV converts to the requested color and
        /// depth.
        /// </summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>() =>
            new(CvtColor(Channels() == 1 ? Cv.ColorConversionCodes.GRAY2BGR : Cv.ColorConversionCodes.BGR2GRAY));

        public new Image<TColor, TDepth> Clone() => new(base.Clone());
        public Image<TColor, TDepth> Copy(Rectangle rect) => new(SubMat(rect.Top, rect.Bottom, rect.Left, rect.Right).Clone());
        public Image<TColor, TDepth> Resize(int width, int height, Inter interpolationType) =>
            new(Resize(new Cv.Size(width, height), 0, 0, (Cv.InterpolationFlags)interpolationType));

        public Image<TColor, TDepth> AbsDiff(Image<TColor, TDepth> image) => new(Cv.Cv2.Abs(this - image).ToMat());

        public void _ThresholdBinary(Gray threshold, Gray maxValue) => Cv.Cv2.Threshold(this, this, threshold.Intensity, maxValue.Intensity, Cv.ThresholdTypes.Binary);
        public void Save(string fileName) => ImWrite(fileName);
    }

    public static class CvInvoke
    {
        /// <summary>
        /// The hierarchy argument is never filled in this stub, unlike Emgu CV, which writes it.
        /// </summary>
        public static void FindContours(Image<Gray, byte> image, VectorOfVectorOfPoint contours, Mat hierarchy, RetrType mode, ChainApproxMethod method, Point offset) =>
            Cv.Cv2.FindContours(image, out contours.Points, out _, (Cv.RetrievalModes)mode, (Cv.ContourApproximationModes)method, new(offset.X, offset.Y));

        public static void DrawContours(Image<Bgr, byte> image, VectorOfVectorOfPoint contours, int contourIdx, MCvScalar color, int thickness) =>
            Cv.Cv2.DrawContours(image, contours.Points, contourIdx, new(color.V0, color.V1, color.V2), thickness);
    }
}
