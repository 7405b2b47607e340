/*
 * Turns a page into indented text. Describe writes a header from the page type and its binding
 * context's TitleText. Walk then visits the logical tree depth first, asking Line for one line per
 * element it knows. Children are indented only under elements that gave a line, so layouts add no
 * depth. Hidden elements drop their whole subtree. Items flattens a list source, descending into
 * grouped items.
 */
using System.Collections;
using System.Linq;
using System.Text;
using SongTextBook.Controls;
using Xamarin.Forms;

namespace SongTextBook.Host
{
    /// <summary>
    /// Writes what a page shows: its type and title, then the visible texts, entries, buttons and lists.
    /// </summary>
    public static class Screen
    {
        public static string Describe(Page page)
        {
            var text = new StringBuilder();
            // A null page gives only the marker, with no header.
            if (page == null) return "(no page)";
            // Read by reflection, so any binding context with a string TitleText works; a missing
            // property or a non-string value leaves the title out, e.g. "== SongPage \"Psalms\""
            // versus "== SongPage".
            var title = page.BindingContext?.GetType().GetProperty("TitleText")?.GetValue(page.BindingContext) as string;
            text.AppendLine($"== {page.GetType().Name}" + (string.IsNullOrEmpty(title) ? "" : $" \"{title}\""));
            Walk(page, text, 1);
            return text.ToString();
        }

        static void Walk(Element element, StringBuilder text, int depth)
        {
            // Returning here skips the hidden element's children too.
            if (element is VisualElement visual && !visual.IsVisible) return;
            var line = Line(element);
            if (line != null) text.AppendLine(new string(' ', depth * 2) + line);
            // Line already describes these controls whole; walking on would repeat their inner
            // images, labels, entries or cells.
            if (element is ListView || element is MyButton || element is MyTextEntry || element is MyCheckBox) return;
            // Depth grows only when this element wrote a line: at depth 1 a line gets two spaces,
            // and its children get four.
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, text, depth + (line != null ? 1 : 0));
        }

        static string Line(Element element)
        {
            switch (element)
            {
                // The custom controls come first: each shows its text, else its image name.
                case MyButton b: return $"[{(string.IsNullOrEmpty(b.Text) ? b.Image : b.Text)}]";
                case MyTextEntry t: return $"{t.LabelText}{(string.IsNullOrEmpty(t.LabelText) ? "" : ": ")}<{t.Text ?? t.Placeholder}>";
                case MyCheckBox c: return $"[{(c.IsSelected ? "x" : " ")}] {c.LabelText}";
                case Button b: return $"[{(string.IsNullOrEmpty(b.Text) ? b.ImageSource?.ToString() : b.Text)}]";
                // A label with empty text writes no line.
                case Label l when !string.IsNullOrEmpty(l.Text): return l.Text;
                case Entry e: return $"<{e.Text ?? e.Placeholder}>";
                case Picker p: return $"({p.SelectedItem ?? p.Title})";
                case Switch s: return s.IsToggled ? "(on)" : "(off)";
                case WebView w: return $"(web: {(w.Source is UrlWebViewSource u ? u.Url : "page")})";
                case ListView l: return "list: " + string.Join(" | ", Items(l.ItemsSource));
                default: return null;
            }
        }

        static string[] Items(IEnumerable items)
        {
            // A null source yields no items, so the list line reads just "list: ".
            if (items == null) return new string[0];
            // A non-string enumerable item is a group: its Key, then its items comma-joined, e.g.
            // "A: Amen, Ave". Any other item shows its Name property, else ToString. Strings are
            // excluded because they enumerate as chars.
            return items.Cast<object>().Select(i => i is IEnumerable group && !(i is string)
                ? $"{i.GetType().GetProperty("Key")?.GetValue(i)}: {string.Join(", ", Items(group))}"
                : i?.GetType().GetProperty("Name")?.GetValue(i)?.ToString() ?? i?.ToString()).ToArray();
        }
    }
}
