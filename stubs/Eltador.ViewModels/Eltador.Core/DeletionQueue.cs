// Stand-in for the maker's core library: deletes queued folders when the process exits.
using Eltador.FileSystem;

namespace Eltador.Core;

public sealed class DeletionQueue : IDeletionQueue
{
    private readonly List<string> _directories = [];

    public DeletionQueue()
    {
        AppDomain.CurrentDomain.ProcessExit += (_, _) => DeleteAll();
    }

    public void AddDirectoryDeletion(string directory)
    {
        lock (_directories)
        {
            _directories.Add(directory);
        }
    }

    public void DeleteAll()
    {
        lock (_directories)
        {
            foreach (var directory in _directories.Where(Directory.Exists))
            {
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (IOException)
                {
                    // A folder still in use stays behind.
                }
            }

            _directories.Clear();
        }
    }
}
