/*
 * Wraps a natively held list of alerts so that WPF code can enumerate it as managed AlertEntry
 * values. AlertsList takes a native handle when it is built and frees it in its finalizer.
 * Enumeration copies each native entry into a new AlertEntry. Read-state changes go back through
 * the same handle by alert id. AlertEntry also supplies values for binding: an unread flag, a font
 * weight, and a plain-text version of the message with links flattened.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.GraphQL;

namespace Fennodex.WPF.Alerts
{
    public struct AlertEntry
    {
        public string message { get; private set; }
        public string beginsAt { get; private set; }
        public string id { get; private set; }
        public string expiresAt { get; private set; }
        public bool read { get; private set; }

        public AlertEntry(string message, string beginsAt, string id, string expiresAt, bool read)
        {
            this.message = message;
            this.beginsAt = beginsAt;
            this.id = id;
            this.expiresAt = expiresAt;
            this.read = read;
        }

        /// <summary>
        /// Converts each native C string with GraphQL.CStringToString, passing false each time, and
        /// treats any nonzero read value as true.
        /// </summary>
        public AlertEntry(AlertEntryStruct alertEntry) : this(
            GraphQL.CStringToString(alertEntry.message, false),
            GraphQL.CStringToString(alertEntry.beginsAt, false),
            GraphQL.CStringToString(alertEntry.id, false),
            GraphQL.CStringToString(alertEntry.expiresAt, false), alertEntry.read != 0)
        { 
        }

        public bool NotRead => !read;
        public string MessageFontWeight => read ? "Thin" : "Normal";
        /// <summary>
        /// Flattens anchor tags into readable text; the regex is rebuilt and run again on every
        /// get. Each match gives either the text before an anchor plus the anchor itself, or a tail
        /// with no anchor. For example, "See &lt;a href="x"&gt;docs&lt;/a&gt; now" becomes "See
        /// docs (x) now".
        /// </summary>
        public string MessagePlainText
        {
            get
            {
                Regex regex = new Regex(@"(?:(?<text>.*?)<a(?: |(?:href=""(?<url>.*?)""|(?:target="".*?"")))*>(?<anchor_text>.*?)</a>|(?<tail>.+))");
                string output = "";
                var matches = regex.Matches(message);
                foreach (Match match in matches)
                {
                    output += match.Groups["text"].Value;

                    var anchorText = match.Groups["anchor_text"].Value;
                    var url = match.Groups["url"].Value;
                    output += anchorText;
                    // The URL is appended only when it adds something: it must be non-empty and
                    // differ from the visible anchor text.
                    if (anchorText.Length > 0 && url.Length > 0 && url != anchorText)
                    {
                        output += $" ({url})";
                    }

                    output += match.Groups["tail"].Value;
                }
                return output;
            }
        }

    }

    public class AlertsList : IEnumerable<AlertEntry>
    {
        /// <summary>
        /// The native list handle, owned by this object from construction until it is finalized.
        /// </summary>
        readonly System.IntPtr instance;

        public AlertsList()
        {
            instance = GraphQL.GraphQLClient_GetAlertsList();
        }

        /// <summary>
        /// The native list is released only when the garbage collector finalizes this object.
        /// Entries already copied into AlertEntry values do not depend on it.
        /// </summary>
        ~AlertsList()
        {
            GraphQL.GraphQLClient_AlertsListDealloc(instance);
        }

        public IEnumerator<AlertEntry> GetEnumerator()
        {
            // The size is queried again before each step, so the loop follows the native count as
            // it stands at each yield.
            for (int ii = 0; ii < GraphQL.GraphQLClient_AlertsListSize(instance); ++ii)
            {
                yield return new AlertEntry(GraphQL.GraphQLClient_GetAlertEntry(instance, ii));
            }

        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void ToggleReadStatus(string id)
        { 
            GraphQL.GraphQLClient_AlertEntryToggleReadStatus(instance, id);
        }

    }
}
