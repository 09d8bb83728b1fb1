/*
 * An empty Avalonia window type with no layout or behaviour of its own.
 */
using Avalonia.Controls;

namespace TouchstonePro.Views
{
    public class SerialWindow : Window
    {
    }
}
