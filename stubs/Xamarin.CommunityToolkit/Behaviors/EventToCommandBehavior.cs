// Stand-in for Xamarin.CommunityToolkit (not served here): EventToCommandBehavior.
// Attached to a view, it listens to the view's event named EventName and runs Command with
// CommandParameter (the event's arguments when no parameter is set). It takes the view's
// BindingContext, so `{Binding ...}` on it reads the page's view model. An EventName that the view
// does not have is an error in the page, reported when the behaviour is attached.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named by EventName, subscribing again
    /// whenever EventName changes and following the view's BindingContext. Unlike the toolkit's
    /// class, this stub has no EventArgsConverter.
    /// </summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null,
                propertyChanged: (bindable, oldValue, newValue) => ((EventToCommandBehavior)bindable).Subscribe());

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        static readonly MethodInfo handlerMethod =
            typeof(EventToCommandBehavior).GetMethod(nameof(OnEventRaised), BindingFlags.Instance | BindingFlags.NonPublic);

        VisualElement view;
        EventInfo eventInfo;
        Delegate handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            Subscribe();
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            Unsubscribe();
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;
            view = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = view?.BindingContext;

        void Subscribe()
        {
            Unsubscribe();
            if (view == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }

            eventInfo = view.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: {view.GetType().Name} has no event named '{EventName}'.", nameof(EventName));
            handler = handlerMethod.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(view, handler);
        }

        void Unsubscribe()
        {
            if (eventInfo != null && handler != null && view != null)
            {
                eventInfo.RemoveEventHandler(view, handler);
            }

            eventInfo = null;
            handler = null;
        }

        void OnEventRaised(object sender, object eventArgs)
        {
            var command = Command;
            if (command == null)
            {
                return;
            }

            // A CommandParameter that has been set to null is passed on as null here, whereas the
            // toolkit's class passes the event arguments whenever the parameter is null.
            var parameter = IsSet(CommandParameterProperty) ? CommandParameter : eventArgs;
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
