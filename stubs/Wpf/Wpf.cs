// A stand-in for PresentationFramework and PresentationCore under Mono, for the tests only: the
// types that the tested classes name in their fields and base types, with nothing behind them.
namespace System.Windows
{
    public class Application { }
    public class Window { }
    public class FrameworkElement { }
    public class ResourceDictionary { }
}
namespace System.Windows.Media.Imaging
{
    public class BitmapImage { }
}
