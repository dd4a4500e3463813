// Stand-in for the Windows object picker wrapper (FejesJoco.Library.Windows), which needs Windows.
// The dialog keeps its scopes and is cancelled at once: nothing is selected.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FejesJoco.Library.Windows
{
    public enum DirectoryScope { Computer, User, Group }

    public class DirectoryObject
    {
        public string Name { get; set; }
        public string UPN { get; set; }
    }

    public class DirectoryObjectDialog : IDisposable
    {
        public bool MultiSelect { get; set; }
        public List<DirectoryScope> Scopes { get; } = new List<DirectoryScope>();
        public List<DirectoryObject> Selections { get; } = new List<DirectoryObject>();

        public void AddScope(DirectoryScope scope, bool users, bool groups, bool computers, bool contacts, bool builtIn, bool wellKnown, bool uplevel)
        {
            Scopes.Add(scope);
        }

        public DialogResult ShowDialog()
        {
            return DialogResult.Cancel;
        }

        public void Dispose()
        {
        }
    }
}
