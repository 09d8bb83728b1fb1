/*
 * Base type for view models, deriving from Avalonia's UserControl.
 */
using Avalonia.Controls;

namespace TouchstonePro.ViewModels;

public class ViewModelBase:UserControl
{
}
