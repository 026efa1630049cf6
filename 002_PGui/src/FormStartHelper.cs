namespace PGui;

/// <summary>
/// Starts a form in a thread and allows waiting for the window to be actually displayed.
/// </summary>
/// <typeparam name="T">Form or derived type.</typeparam>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class FormStartHelper<T> where T: Form, new()
{
    private T? _form;
    private Thread _thread;

    public T? Form => _form;
    private bool _started = false;

    /// <summary>
    /// Blocks until the form's Load event has fired on its own thread, or its start has failed.
    /// </summary>
    public FormStartHelper()
    {
        _thread = new Thread(Runnable);
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
        WaitStarted();
    }

    private void Runnable()
    {
        try
        {
            _form = new();
            _form.Load += form_Loaded;
            // Runs the form's own message loop on this thread and returns when the form closes;
            // WaitTerminated waits for that.
            Application.Run(_form);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(ex.ToString());
            form_Loaded(_form, EventArgs.Empty);
            return;
        }
    }

    private void WaitStarted()
    {
        lock (this)
        {
            while (!_started)
            {
                // Re-checks _started in a loop, so a pulse sent before waiting is not lost.
                Monitor.Wait(this, 1000);
            }
        }
    }

    private void form_Loaded(object? sender, EventArgs e)
    {
        lock(this)
        {
            _started = true;
            Monitor.Pulse(this);
        }
    }

    public void WaitTerminated()
    {
        _thread.Join();
    }
}
