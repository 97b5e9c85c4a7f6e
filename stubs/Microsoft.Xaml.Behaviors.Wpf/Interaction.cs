// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served): event triggers that run a bound command.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Interaction.Triggers: each trigger added to an element's list listens to its event on that
    /// element. The list is a Freezable held by the element, so bindings inside it see the
    /// element's DataContext.
    /// </summary>
    public static class Interaction
    {
        // Registered under another name so that XAML fills the list through GetTriggers.
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("TriggerList", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject element)
        {
            if (element.GetValue(TriggersProperty) is not TriggerCollection triggers)
            {
                triggers = new TriggerCollection();
                ((INotifyCollectionChanged)triggers).CollectionChanged += (s, e) =>
                {
                    foreach (EventTrigger trigger in e.NewItems ?? Array.Empty<EventTrigger>())
                    {
                        trigger.Attach(element);
                    }
                };
                element.SetValue(TriggersProperty, triggers);
            }

            return triggers;
        }
    }

    public class TriggerCollection : FreezableCollection<EventTrigger>
    {
        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public class ActionCollection : FreezableCollection<InvokeCommandAction>
    {
        protected override Freezable CreateInstanceCore() => new ActionCollection();
    }

    /// <summary>
    /// Runs its actions each time the named event of the element it is attached to is raised.
    /// </summary>
    [System.Windows.Markup.ContentProperty(nameof(Actions))]
    public class EventTrigger : Freezable
    {
        private static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("ActionList", typeof(ActionCollection), typeof(EventTrigger));

        public string EventName { get; set; }

        public ActionCollection Actions
        {
            get
            {
                if (GetValue(ActionsProperty) is not ActionCollection actions)
                {
                    SetValue(ActionsProperty, actions = new ActionCollection());
                }

                return actions;
            }
        }

        internal void Attach(DependencyObject element)
        {
            var eventInfo = element.GetType().GetEvent(EventName);
            var onEvent = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, onEvent));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
            {
                action.Invoke();
            }
        }

        protected override Freezable CreateInstanceCore() => new EventTrigger();
    }

    public class InvokeCommandAction : Freezable
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        internal void Invoke()
        {
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }

        protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
    }
}
