/*
 * Code-behind for the scheduler window; the constructor builds its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors.Core;

namespace PribeMex.Common.UI.View;
public partial class SchedulerWindow
{
    public SchedulerWindow()
    {
        var behavior = new ConditionBehavior();
        InitializeComponent();
    }
}
