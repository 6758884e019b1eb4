// Part of the plain stand-in of the Android host: Android.App dialogs (Dialog, AlertDialog and its Builder).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>A window over its activity; shown on the host's screen print while showing.</summary>
    public class Dialog
    {
        internal readonly Context m_context;
        internal readonly FrameLayout m_panel;
        internal bool m_cancelable = true;
        internal string m_title;

        public Dialog(Context context)
        {
            m_context = context;
            m_panel = new FrameLayout(context);
        }

        public Context Context => m_context;
        internal Activity Owner => m_context as Activity;
        public bool IsShowing { get; private set; }
        internal virtual string Message => null;

        /// <summary>Raised (posted, as on Android) after the dialog went away.</summary>
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public void SetTitle(string title) { m_title = title; }
        public void SetTitle(int titleId) { m_title = m_context.GetString(titleId); }
        public void SetCancelable(bool flag) { m_cancelable = flag; }

        public virtual void Show()
        {
            if (IsShowing) return;
            OnFirstShow();
            IsShowing = true;
            Context.Host.DialogShown(this);
        }

        internal virtual void OnFirstShow() { }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Context.Host.DialogDismissed(this);
            Context.Host.Looper.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
        }

        public void Cancel()
        {
            // Unlike Android, where cancel() notifies its cancel listener even when the dialog is
            // not showing, CancelEvent here is raised only while the dialog is showing.
            if (!IsShowing) return;
            Context.Host.Looper.Post(() => CancelEvent?.Invoke(this, EventArgs.Empty));
            Dismiss();
        }

        /// <summary>Gone with its activity: no events.</summary>
        internal void Drop() { IsShowing = false; }
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> m_buttonSpecs =
            new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        internal readonly Dictionary<int, Button> m_buttons = new Dictionary<int, Button>();
        private string m_message;

        protected AlertDialog(Context context) : base(context) { }

        internal override string Message => m_message;
        public void SetMessage(string message) { m_message = message; }

        /// <summary>The button of DialogButtonType (as int); null before the first Show().</summary>
        public Button GetButton(int whichButton) => m_buttons.TryGetValue(whichButton, out Button button) ? button : null;

        internal override void OnFirstShow()
        {
            if (m_buttons.Count > 0) return;
            foreach (int which in new[] { (int)DialogButtonType.Positive, (int)DialogButtonType.Negative, (int)DialogButtonType.Neutral })
            {
                var button = new Button(m_context);
                if (m_buttonSpecs.TryGetValue(which, out var spec))
                {
                    button.Text = spec.Key;
                    EventHandler<DialogClickEventArgs> handler = spec.Value;
                    // The button's own listener: the builder's handler, then dismiss. Click += replaces it.
                    button.m_ownClick = () => { handler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); };
                }
                else
                {
                    button.Visibility = ViewStates.Gone;
                }
                m_buttons[which] = button;
            }
        }

        internal void SetButtonSpec(int which, string text, EventHandler<DialogClickEventArgs> handler) =>
            m_buttonSpecs[which] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);

        internal void SetView(View view)
        {
            m_panel.RemoveAllViews();
            if (view != null) m_panel.AddView(view);
        }

        internal View ContentView => m_panel.GetChildAt(0);

        public class Builder
        {
            private readonly Context m_context;
            private string m_title, m_message;
            private View m_view;
            private bool m_cancelable = true;
            private readonly List<Tuple<int, string, EventHandler<DialogClickEventArgs>>> m_buttons = new List<Tuple<int, string, EventHandler<DialogClickEventArgs>>>();

            public Builder(Context context) { m_context = context; }

            public Context Context => m_context;
            public Builder SetTitle(string title) { m_title = title; return this; }
            public Builder SetTitle(int titleId) { m_title = m_context.GetString(titleId); return this; }
            public Builder SetMessage(string message) { m_message = message; return this; }
            public Builder SetMessage(int messageId) { m_message = m_context.GetString(messageId); return this; }
            public Builder SetView(View view) { m_view = view; return this; }
            public Builder SetCancelable(bool cancelable) { m_cancelable = cancelable; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, handler);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, m_context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, m_context.GetString(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, text, handler);
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, m_context.GetString(textId), handler);

            private Builder Button(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                m_buttons.Add(Tuple.Create((int)which, text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(m_context);
                dialog.SetTitle(m_title);
                dialog.SetMessage(m_message);
                dialog.SetView(m_view);
                dialog.SetCancelable(m_cancelable);
                foreach (var button in m_buttons) dialog.SetButtonSpec(button.Item1, button.Item2, button.Item3);
                return dialog;
            }

            public AlertDialog Show()
            {
                AlertDialog dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
