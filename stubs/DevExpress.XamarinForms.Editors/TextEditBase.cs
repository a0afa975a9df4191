// Stand-in for DevExpress.XamarinForms (not served here).
// TextEditBase and the text editors (TextEdit, PasswordEdit, MultilineEdit): Text is kept two-way
// and shown in an Entry (an Editor for MultilineEdit) that the user types into.
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    public abstract class TextEditBase : EditBase
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextEditBase), null, BindingMode.TwoWay, propertyChanged: OnTextChanged);

        readonly InputView input;

        protected TextEditBase(InputView input)
        {
            this.input = input;
            input.SetBinding(InputView.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            input.SetBinding(InputView.IsReadOnlyProperty, new Binding(nameof(IsReadOnly), source: this));
            input.SetBinding(InputView.TextColorProperty, new Binding(nameof(TextColor), source: this));
            SetValueView(input);
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public override string DisplayText => Text ?? string.Empty;

        protected override void ClearValue()
        {
            Text = string.Empty;
        }

        protected override void OnDisplayTextChanged()
        {
            base.OnDisplayTextChanged();
            if (input is Entry entry)
                entry.Placeholder = PlaceholderText;
            else if (input is Editor editor)
                editor.Placeholder = PlaceholderText;
        }

        static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TextEditBase)bindable).OnDisplayTextChanged();
        }
    }

    public class TextEdit : TextEditBase
    {
        public TextEdit()
            : base(new Entry())
        {
        }
    }

    public class PasswordEdit : TextEditBase
    {
        public PasswordEdit()
            : base(new Entry { IsPassword = true })
        {
        }
    }

    public class MultilineEdit : TextEditBase
    {
        public MultilineEdit()
            : base(new Editor())
        {
        }
    }
}
