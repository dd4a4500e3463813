// Stand-in for Infragistics' WPF persistence library, which is not available here:
// a persistence group that only keeps the objects added to it.
using System.Collections.Generic;
using System.Windows;

namespace Infragistics.Persistence
{
    public class PersistenceGroup : DependencyObject
    {
        public List<DependencyObject> RegisteredObjects { get; } = new List<DependencyObject>();
    }
}
