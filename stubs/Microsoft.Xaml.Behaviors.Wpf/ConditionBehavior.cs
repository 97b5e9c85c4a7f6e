// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served): the condition behavior, which the
// scheduler window only creates.
namespace Microsoft.Xaml.Behaviors.Core
{
    public class ConditionBehavior
    {
    }
}
