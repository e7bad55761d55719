// Stand-in for the maker's WpfUtils library (see README.md): the base of the plug-in's views.
using System.Windows.Controls;

namespace WpfUtils.Windows.BaseViews
{
    public class BaseView : UserControl
    {
    }
}
