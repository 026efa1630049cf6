namespace PGui.Util;

/// <summary>
/// Watches one file by reading its last write time once a second, for drives where a
/// FileSystemWatcher gets no events; Changed is raised on a timer thread.
/// </summary>
public class PollingFileSystemWatcher
{
    private const int INTERVAL_MS = 1000;
    private readonly FileInfo file;
    private readonly System.Threading.Timer timer;
    private DateTime lastWriteTime;

    public event FileSystemEventHandler Changed;

    public PollingFileSystemWatcher(FileInfo file)
    {
        this.file = file;
        lastWriteTime = LastWriteTime();
        timer = new System.Threading.Timer(Poll, null, INTERVAL_MS, INTERVAL_MS);
    }

    private DateTime LastWriteTime()
    {
        file.Refresh();
        return file.LastWriteTimeUtc;
    }

    private void Poll(object state)
    {
        var writeTime = LastWriteTime();
        if (writeTime == lastWriteTime) return;
        lastWriteTime = writeTime;
        Changed?.Invoke(this, new FileSystemEventArgs(WatcherChangeTypes.Changed, file.DirectoryName!, file.Name));
    }

    public void Close() => timer.Dispose();
}
