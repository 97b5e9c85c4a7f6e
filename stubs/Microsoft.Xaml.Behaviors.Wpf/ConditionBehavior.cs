// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served): the condition behavior, which the
// scheduler and configurator windows only create.
namespace Microsoft.Xaml.Behaviors.Core
{
    public class ConditionBehavior
    {
    }
}
