// Stand-in for the maker's Drarotro.Hesiod.Core library (help center part): opens a help topic
// file beside the program with the system's shell; a missing file or opener throws.
using System;
using System.Diagnostics;
using System.IO;

namespace Drarotro.Hesiod.Core.HelpCenter
{
    /// <summary>Opens the help topics of the Hesiod products.</summary>
    public static class HelpCenter
    {
        /// <summary>
        /// Opens the topic file Help/&lt;productName&gt;/&lt;lcid&gt;/&lt;topicId&gt;.htm of the program's folder.
        /// </summary>
        /// <exception cref="FileNotFoundException">The topic file is missing.</exception>
        public static void HandleHelpTopic(int topicId, string productName, int lcid)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", productName, lcid.ToString(), topicId + ".htm");
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Help topic not found: " + path, path);
            }
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }

    /// <summary>A form view of a Hesiod snap-in.</summary>
    public interface IHesiodFormView
    {
        /// <summary>Help topic of the view.</summary>
        int HelpTopicId { get; }
    }
}
