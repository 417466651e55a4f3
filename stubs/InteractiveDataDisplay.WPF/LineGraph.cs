// Stand-in for InteractiveDataDisplay.WPF (no registry here serves it): the program only
// constructs a LineGraph and never shows or calls it.
namespace InteractiveDataDisplay.WPF
{
    public class LineGraph
    {
    }
}
