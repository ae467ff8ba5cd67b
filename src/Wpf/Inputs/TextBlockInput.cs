using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Solvelia.Installer.AppStart.Wpf.Inputs;

/// <summary>
/// Provides attached properties for formatted text display.
/// </summary>
public class TextBlockInput
{
    /// <summary>
    /// Identifies the FormattedText attached property.
    /// </summary>
    public static readonly DependencyProperty FormattedTextProperty =
        DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlockInput),
            new PropertyMetadata(string.Empty, OnFormattedTextChanged));

    /// <summary>
    /// Gets the formatted text value from the specified object.
    /// </summary>
    /// <param name="obj">The dependency object to get the value from.</param>
    /// <returns>The formatted text value.</returns>
    public static string GetFormattedText(DependencyObject obj)
    {
        return (string)obj.GetValue(FormattedTextProperty);
    }

    /// <summary>
    /// Sets the formatted text value on the specified object.
    /// </summary>
    /// <param name="obj">The dependency object to set the value on.</param>
    /// <param name="value">The formatted text value to set.</param>
    public static void SetFormattedText(DependencyObject obj, string value)
    {
        obj.SetValue(FormattedTextProperty, value);
    }

    /// <summary>
    /// Handles changes to the FormattedText property and applies formatting to the TextBlock.
    /// </summary>
    /// <param name="d">The dependency object whose property changed.</param>
    /// <param name="e">The event data for the property changed event.</param>
    private static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock textBlock)
            return;

        // Old inlines are cleared so that setting the property again replaces the text instead of
        // appending.
        textBlock.Inlines.Clear();

        string text = e.NewValue as string ?? string.Empty;
        if (string.IsNullOrEmpty(text))
        {
            textBlock.Inlines.Add(new Run(text));
            return;
        }

        // CRLF and lone CR are mapped to LF so the split gives one entry per line. For example,
        // "a\r\nb" becomes "a" and "b".
        text = text.Replace("\r\n", "\n").Replace("\r", "\n");
        ProcessFormattedText(text, textBlock);
    }

    /// <summary>
    /// Processes the formatted text, handling line breaks and applying formatting.
    /// </summary>
    /// <param name="text">The text to process.</param>
    /// <param name="textBlock">The target TextBlock.</param>
    private static void ProcessFormattedText(string text, TextBlock textBlock)
    {
        var lines = text.Split('\n');

        for (int i = 0; i < lines.Length; i++)
        {
            ProcessBoldText(lines[i], textBlock);

            // Breaks go only between lines, so there is no trailing break after the last line.
            if (i < lines.Length - 1)
            {
                textBlock.Inlines.Add(new LineBreak());
            }
        }
    }

    /// <summary>
    /// Processes text for bold formatting (text enclosed in **).
    /// </summary>
    /// <param name="text">The text to process.</param>
    /// <param name="textBlock">The target TextBlock.</param>
    private static void ProcessBoldText(string text, TextBlock textBlock)
    {
        if (string.IsNullOrEmpty(text))
        {
            // An empty run keeps blank lines visible as their own row.
            textBlock.Inlines.Add(new Run(""));
            return;
        }

        // Heading lines lose every '#', not only the leading ones. They are trimmed and wrapped in
        // ** so the whole line is bold. For example, "## Terms" becomes "**Terms**".
        if (text.StartsWith("#"))
        {
            text = text.Replace("#", string.Empty).Trim();
            var sb = new System.Text.StringBuilder(text);
            // Inserts "*" twice, giving the opening "**".
            sb.Insert(0, "*", 2);
            text = sb.Append("**").ToString();
            sb.Clear();
        }

        string boldMarker = "**";
        int startIdx = 0;

        while (true)
        {
            int openIdx = text.IndexOf(boldMarker, startIdx, StringComparison.Ordinal);
            if (openIdx == -1)
            {
                // Plain text after the last closed bold pair is added as a normal run.
                if (startIdx < text.Length)
                {
                    string remaining = text.Substring(startIdx);
                    textBlock.Inlines.Add(new Run(remaining));
                }
                else if (startIdx == 0)
                {
                    textBlock.Inlines.Add(new Run(text));
                }
                break;
            }

            int closeIdx = text.IndexOf(boldMarker, openIdx + boldMarker.Length, StringComparison.Ordinal);
            // An opening marker without a close is shown literally. For example, "a **b" becomes
            // one plain run "a **b".
            if (closeIdx == -1)
            {
                string remaining = text.Substring(startIdx);
                textBlock.Inlines.Add(new Run(remaining));
                break;
            }

            if (openIdx > startIdx)
            {
                string before = text.Substring(startIdx, openIdx - startIdx);
                textBlock.Inlines.Add(new Run(before));
            }

            // For example, "x **y** z" produces the runs "x ", bold "y", and " z".
            var boldRun = new Run(text.Substring(openIdx + boldMarker.Length, closeIdx - openIdx - boldMarker.Length))
            {
                FontWeight = FontWeights.Bold
            };

            textBlock.Inlines.Add(boldRun);

            // Scanning resumes right after the closing marker, so the pairs never overlap.
            startIdx = closeIdx + boldMarker.Length;
        }
    }
}
