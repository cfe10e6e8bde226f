// Stand-in for Silverlight's System.Windows.Point, Size, Rect and Thickness: plain value types with value
// equality; Rect(Point, Point) spans the two corners whichever way round they are given.
namespace System.Windows
{
    public struct Point
    {
        private double _x;
        private double _y;

        public Point(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public static bool operator ==(Point point1, Point point2)
        {
            return point1._x == point2._x && point1._y == point2._y;
        }

        public static bool operator !=(Point point1, Point point2)
        {
            return !(point1 == point2);
        }

        public override bool Equals(object o)
        {
            return o is Point && this == (Point)o;
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode() ^ (_y.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return string.Format(Globalization.CultureInfo.InvariantCulture, "{0},{1}", _x, _y);
        }
    }

    public struct Size
    {
        private double _width;
        private double _height;

        public Size(double width, double height)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Width and Height cannot be negative.");
            }
            _width = width;
            _height = height;
        }

        public static Size Empty
        {
            get
            {
                Size size = new Size();
                size._width = double.NegativeInfinity;
                size._height = double.NegativeInfinity;
                return size;
            }
        }

        public bool IsEmpty
        {
            get { return _width < 0; }
        }

        public double Width
        {
            get { return _width; }
            // This setter and the Height setter store a negative value as given in this stub,
            // unlike Silverlight's Size, which throws ArgumentException for a value below 0.
            set { _width = value; }
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public static bool operator ==(Size size1, Size size2)
        {
            return size1._width == size2._width && size1._height == size2._height;
        }

        public static bool operator !=(Size size1, Size size2)
        {
            return !(size1 == size2);
        }

        public override bool Equals(object o)
        {
            return o is Size && this == (Size)o;
        }

        public override int GetHashCode()
        {
            return _width.GetHashCode() ^ (_height.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return string.Format(Globalization.CultureInfo.InvariantCulture, "{0},{1}", _width, _height);
        }
    }

    public struct Rect
    {
        private double _x;
        private double _y;
        private double _width;
        private double _height;

        public Rect(double x, double y, double width, double height)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Width and Height cannot be negative.");
            }
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        public Rect(Point point1, Point point2)
        {
            _x = Math.Min(point1.X, point2.X);
            _y = Math.Min(point1.Y, point2.Y);
            _width = Math.Abs(point2.X - point1.X);
            _height = Math.Abs(point2.Y - point1.Y);
        }

        public Rect(Point location, Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public static Rect Empty
        {
            get
            {
                Rect rect = new Rect();
                rect._x = double.PositiveInfinity;
                rect._y = double.PositiveInfinity;
                rect._width = double.NegativeInfinity;
                rect._height = double.NegativeInfinity;
                return rect;
            }
        }

        public bool IsEmpty
        {
            get { return _width < 0; }
        }

        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public double Width
        {
            get { return _width; }
            // This setter and the Height setter store a negative value as given in this stub,
            // unlike Silverlight's Rect, which throws ArgumentException for a value below 0.
            set { _width = value; }
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public double Left
        {
            get { return _x; }
        }

        public double Top
        {
            get { return _y; }
        }

        public double Right
        {
            get { return IsEmpty ? double.NegativeInfinity : _x + _width; }
        }

        public double Bottom
        {
            get { return IsEmpty ? double.NegativeInfinity : _y + _height; }
        }

        public bool Contains(Point point)
        {
            return !IsEmpty && point.X >= _x && point.X <= _x + _width && point.Y >= _y && point.Y <= _y + _height;
        }

        public static bool operator ==(Rect rect1, Rect rect2)
        {
            return rect1._x == rect2._x && rect1._y == rect2._y && rect1._width == rect2._width && rect1._height == rect2._height;
        }

        public static bool operator !=(Rect rect1, Rect rect2)
        {
            return !(rect1 == rect2);
        }

        public override bool Equals(object o)
        {
            return o is Rect && this == (Rect)o;
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode() ^ (_y.GetHashCode() * 7) ^ (_width.GetHashCode() * 31) ^ (_height.GetHashCode() * 127);
        }

        public override string ToString()
        {
            return string.Format(Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}", _x, _y, _width, _height);
        }
    }

    public struct Thickness
    {
        private double _left;
        private double _top;
        private double _right;
        private double _bottom;

        public Thickness(double uniformLength)
        {
            _left = _top = _right = _bottom = uniformLength;
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            _left = left;
            _top = top;
            _right = right;
            _bottom = bottom;
        }

        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }

        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }

        public double Right
        {
            get { return _right; }
            set { _right = value; }
        }

        public double Bottom
        {
            get { return _bottom; }
            set { _bottom = value; }
        }

        public static bool operator ==(Thickness t1, Thickness t2)
        {
            return t1._left == t2._left && t1._top == t2._top && t1._right == t2._right && t1._bottom == t2._bottom;
        }

        public static bool operator !=(Thickness t1, Thickness t2)
        {
            return !(t1 == t2);
        }

        public override bool Equals(object o)
        {
            return o is Thickness && this == (Thickness)o;
        }

        public override int GetHashCode()
        {
            return _left.GetHashCode() ^ (_top.GetHashCode() * 7) ^ (_right.GetHashCode() * 31) ^ (_bottom.GetHashCode() * 127);
        }

        public override string ToString()
        {
            return string.Format(Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}", _left, _top, _right, _bottom);
        }
    }
}
