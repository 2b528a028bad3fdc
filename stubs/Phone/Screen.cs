// Stand-in for the phone's screen and touch: the visible part of the page as text, and a user's
// typing, taps and picks, each on the main thread.
using System.Reflection;
using System.Text;

namespace Android.Stub
{
    public static class Screen
    {
        public static string Render() => Phone.OnMain(() =>
        {
            var text = new StringBuilder();
            foreach (var element in Visible(Phone.Page))
            {
                string line = element switch
                {
                    Label label when !string.IsNullOrEmpty(label.Text) => label.Text,
                    Entry entry => $"[{entry.StyleId}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}]",
                    Button button => $"({button.Text}){(button.IsEnabled ? "" : " disabled")}",
                    CheckBox box => box.IsChecked ? "[x]" : "[ ]",
                    Picker picker => string.Join("\n", picker.Items.Select((item, i) => $"{(i == picker.SelectedIndex ? ">" : " ")} {i + 1}. {item}")),
                    ActivityIndicator spinner when spinner.IsRunning => "...",
                    _ => null
                };
                if (line != null) text.AppendLine(line);
            }
            return text.ToString();
        });

        public static void Type(string name, string text) => Phone.OnMain(() => ((Entry)Find(name)).Text = text);

        public static void Pick(int number) => Phone.OnMain(() => Visible(Phone.Page).OfType<Picker>().Single().SelectedIndex = number - 1);

        // A Button is clicked, a CheckBox toggled, a view with a TapGestureRecognizer (or inside one) tapped.
        public static void Tap(string nameOrText) => Phone.OnMain(() =>
        {
            var element = Find(nameOrText);
            if (element is Button button) { if (button.IsEnabled) button.SendClicked(); }
            else if (element is CheckBox box) box.IsChecked = !box.IsChecked;
            else
            {
                while (element is View view && !view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) element = view.Parent as VisualElement;
                if (element is not View tapped) throw new ArgumentException("Nothing to tap: " + nameOrText);
                // TapGestureRecognizer.SendTapped is internal in MAUI 10.0.100; a renderer calls it on a tap, so the phone does too.
                typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(tapped.GestureRecognizers.OfType<TapGestureRecognizer>().First(), [tapped, null]);
            }
            return 0;
        });

        private static VisualElement Find(string nameOrText) =>
            Phone.Page.FindByName<VisualElement>(nameOrText)
            ?? Visible(Phone.Page).FirstOrDefault(e => (e as Button)?.Text == nameOrText || (e as Label)?.Text == nameOrText)
            ?? throw new ArgumentException("Not on the screen: " + nameOrText);

        private static IEnumerable<VisualElement> Visible(IVisualTreeElement element)
        {
            if (element is VisualElement { IsVisible: false }) yield break;
            if (element is VisualElement visual) yield return visual;
            foreach (var child in element.GetVisualChildren())
                foreach (var descendant in Visible(child)) yield return descendant;
        }
    }
}
