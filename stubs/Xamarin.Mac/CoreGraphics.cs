// Stands in for Xamarin.Mac's CoreGraphics geometry (CGSize, CGRect).
namespace CoreGraphics
{
    public struct CGSize
    {
        /// <summary>
        /// Plain double fields here, whereas Xamarin.Mac's CGSize has nfloat Width and Height.
        /// </summary>
        public double Width, Height;
        public CGSize(double width, double height) { Width = width; Height = height; }
    }

    public struct CGRect
    {
        public double X, Y, Width, Height;
        public CGRect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public CGSize Size { get { return new CGSize(Width, Height); } }
        public override string ToString() { return string.Format("{0},{1} {2}x{3}", X, Y, Width, Height); }
    }
}
