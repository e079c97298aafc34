/*
 * Lets an event of a view run a bound command. On attach, the event named by EventName is found by
 * reflection on the view's runtime type and a delegate to OnEvent is subscribed. On detach, the
 * stored event and delegate are unsubscribed, so OnAttachedTo must have run first for that view.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZALVERO.Behaviors
{
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(EventToCommandBehavior));

        public string EventName { get; set; }

        private EventInfo _event;
        private Delegate _handler;

        /// <summary>
        /// Kad se na elementu dogodi događaj EventName, izvršava se Command s CommandParameter.
        /// BindingContext prati element, pa se vezivanja razrješavaju na njegovoj stavci.
        /// </summary>
        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);
            BindingContext = view.BindingContext;
            view.BindingContextChanged += View_BindingContextChanged;

            // EventName must name a public event of the view's runtime type; otherwise
            // GetRuntimeEvent gives null and the next line throws.
            _event = view.GetType().GetRuntimeEvent(EventName);
            // OnEvent is private, hence NonPublic. Its object parameters let CreateDelegate bind
            // it to handler types whose sender and argument are reference types.
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, GetType().GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            _event.AddEventHandler(view, _handler);
        }

        protected override void OnDetachingFrom(View view)
        {
            _event.RemoveEventHandler(view, _handler);
            view.BindingContextChanged -= View_BindingContextChanged;
            base.OnDetachingFrom(view);
        }

        private void View_BindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((View)sender).BindingContext;
        }

        private void OnEvent(object sender, object e)
        {
            var command = (ICommand)GetValue(CommandProperty);
            var parameter = GetValue(CommandParameterProperty);
            // A null command does nothing, and CanExecute is checked with the same parameter, so a
            // command that cannot execute ignores the event.
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
