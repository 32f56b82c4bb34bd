using Xamarin.Forms;

namespace POST.Controls
{
    /// <summary>
    /// A label whose LetterSpacing is given in ems (0.03 = 3% of the font size).
    /// </summary>
    public class KernedLabel : Label
    {
        public static readonly BindableProperty LetterSpacingProperty = BindableProperty.Create(
            nameof(LetterSpacing), typeof(float), typeof(KernedLabel), 0f,
            propertyChanged: (bindable, oldValue, newValue) => ((KernedLabel)bindable).CharacterSpacing = (float)newValue * ((KernedLabel)bindable).FontSize);

        public float LetterSpacing
        {
            get => (float)GetValue(LetterSpacingProperty);
            set => SetValue(LetterSpacingProperty, value);
        }
    }
}
