using System.Windows;
using Microsoft.Xaml.Behaviors.Core;

namespace PribeMex.Common.UI.View;
public partial class SchedulerWindow
{
    public SchedulerWindow()
    {
        // The behavior instance is created and then dropped, never attached to anything.
        var cb = new ConditionBehavior();
        InitializeComponent();
    }
}
