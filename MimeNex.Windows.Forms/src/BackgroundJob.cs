using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MimeNex.Windows.Forms {

  /// <summary>
  /// Ejecuta un trabajo en un hilo aparte sin bloquear la interfaz de usuario. Cuando inicia el
  /// trabajo, el control indicado se oculta con un panel semitransparente que exhibe el progreso
  /// del trabajo. Se puede forzar la cancelación del trabajo a traves de los métodos pertinentes
  /// </summary>
  public class BackgroundJob
      :Component {

    /// <summary>
    /// Constructor
    /// </summary>
    public BackgroundJob() {
      backgroundWorker = new BackgroundWorker();
      progressOverlay = new ProgressOverlay();
      cancelCallback = null;

      backgroundWorker.WorkerReportsProgress = true;
      backgroundWorker.WorkerSupportsCancellation = true;

      backgroundWorker.DoWork += BackgroundWorker_DoWork;
      backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
      backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
    }

    /// <summary>
    /// Constructor para diseñadores
    /// </summary>
    public BackgroundJob(IContainer container)
        :this() => container.Add(this);

    /// <summary>
    /// Indica si el trabajo se está ejecutando
    /// </summary>
    public bool IsRunning => backgroundWorker.IsBusy;

    /// <summary>
    /// Indica si el trabajo se debe cancelar. Este atributo es de solo lectura desde los trabajos
    /// ejecutados en hilos aparte.
    /// </summary>
    public bool ShouldCancel => backgroundWorker.CancellationPending;

    /// <summary>
    /// Deberes del ciclo de vida
    /// </summary>
    protected override void Dispose(bool disposing) {
      // The overlay and worker are created by this component and are released with it.
      if (disposing) {
        progressOverlay.Dispose();
        backgroundWorker.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Establece el progreso del trabajo
    /// </summary>
    /// <param name="value">
    /// Valor entero que varía de 0 a 100 que determina el grado de progreso del trabajo
    /// </param>
    public void SetProgress(int value) {
      // Progress is reported through the worker, which raises ProgressChanged on the thread that
      // started it. The overlay is then updated from there instead of from the job thread.
      backgroundWorker.ReportProgress(value);
    }

    /// <summary>
    /// Ejecuta el trabajo en un hilo aparte y opcionalmente invoca a un método de devolución de
    /// llamada cuando el trabajo termina. Visualmente, el control indicado es ocultado
    /// remplazándolo por un panel semitransparente que muestra el progreso del trabajo
    /// </summary>
    /// <param name="coveredControl">
    /// El control que va a bloquearse mientras el trabajo se está ejecutando
    /// </param>
    /// <param name="job">
    /// Trabajo que se ejecuta en un hilo aparte
    /// </param>
    /// <param name="callback">
    /// Método de devolución que se invoca al terminar el trabajo
    /// </param>
    public void Run(Control coveredControl, Action job, Action callback = null) {
      if (job == null)
        throw new ArgumentNullException("job");

      RunWithAnyResult(coveredControl, () => {
        job();
        // Returning null makes a job that reads ShouldCancel and returns early be reported as
        // cancelled.
        return null;
      }, result => {
        if (callback != null)
          callback();
      });
    }

    /// <summary>
    /// Ejecuta el trabajo en un hilo aparte e invoca a un método de devolución de llamada que
    /// recibe la excepción lanzada por el trabajo, o null si no hubo error. Visualmente, el
    /// control indicado es ocultado remplazándolo por un panel semitransparente que muestra el
    /// progreso del trabajo
    /// </summary>
    /// <param name="coveredControl">
    /// El control que va a bloquearse mientras el trabajo se está ejecutando
    /// </param>
    /// <param name="job">
    /// Trabajo que se ejecuta en un hilo aparte y lanza una excepción para indicar que hubo un
    /// error
    /// </param>
    /// <param name="callback">
    /// Método de devolución que recibe la excepción del trabajo
    /// </param>
    public void Run(Control coveredControl, Action job, Action<Exception> callback) {
      if (job == null)
        throw new ArgumentNullException("job");

      // A job that succeeds returns null here. So if cancellation is pending when it finishes, the
      // completion handler treats it as cancelled and this callback is not invoked at all.
      RunWithAnyResult(coveredControl, () => {
        try {
          job();
          return null;
        } catch (Exception exception) {
          return exception;
        }
      }, result => callback((Exception)result));
    }

    /// <summary>
    /// Ejecuta un trabajo en un hilo aparte y si termina exitosamente invoca a un método de
    /// devolución de llamada pasándole el resultado del trabajo.
    /// </summary>
    /// <typeparam name="T">
    /// Tipo del resultado del trabajo
    /// </typeparam>
    /// <param name="coveredControl">
    /// El control que va a bloquearse mientras el trabajo se está ejecutando
    /// </param>
    /// <param name="job">
    /// Trabajo que se ejecuta en un hilo aparte y da como resultado un valor
    /// </param>
    /// <param name="callback">
    /// Método de devolución que recibe el resultado del trabajo
    /// </param>
    public void RunWithResult<T>(Control coveredControl, Func<T> job, Action<T> callback) {
      if (job == null)
        throw new ArgumentNullException("job");

      if (callback == null)
        throw new ArgumentNullException("callback");

      // The boxed object is cast back to T. A null result for a value type T would fail this cast.
      RunWithAnyResult(coveredControl, () => job(), result => callback((T)result));
    }

    /// <summary>
    /// Ejecuta un trabajo en un hilo aparte y si termina exitosamente invoca a un método de
    /// devolución de llamada pasándole el resultado del trabajo.
    /// </summary>
    /// <param name="coveredControl">
    /// El control que va a bloquearse mientras el trabajo se está ejecutando
    /// </param>
    /// <param name="job">
    /// Trabajo que se ejecuta en un hilo aparte y da como resultado un valor
    /// </param>
    /// <param name="callback">
    /// Método de devolución que recibe el resultado del trabajo
    /// </param>
    private void RunWithAnyResult(Control coveredControl, Func<object> job, Action<object> callback) {
      if (job == null)
        throw new ArgumentNullException("job");

      if (callback == null)
        throw new ArgumentNullException("callback");

      // This check comes before any overlay change, so a rejected second call leaves the panel and
      // handlers of the running job untouched.
      if (backgroundWorker.IsBusy)
        throw new InvalidOperationException("The background job is still running.");

      // The progress is set before the panel is shown, so a value left over from an earlier run is
      // not displayed.
      progressOverlay.SetProgress(-1);
      progressOverlay.ShowLink(coveredControl);
      // The handler is attached only after ShowLink, because Owner is read from the overlay once
      // it is linked to the covered control. It keeps that window from closing while the job runs.
      progressOverlay.Owner.FormClosing += Owner_FormClosing;

      backgroundWorker.RunWorkerAsync(new JobContext {
        Job = job,
        Callback = callback,
        Result = null
      });
    }

    private BackgroundWorker backgroundWorker;
    private ProgressOverlay progressOverlay;
    private Action cancelCallback;
    private class JobContext {
      public Func<object> Job;
      public Action<object> Callback;
      public object Result;
    }

    /// <summary>
    /// Activa el botón cancelar y guarda el método de devolución de llamada que se invocará al
    /// cancelar el trabajo
    /// </summary>
    ///
    /// <param name="callback">
    /// Método a invocar después de que se ha intentado cancelar el trabajo
    /// </param>
    public void ActivateCancel(Action callback = null) {
      // The callback is stored before the button is activated, so a click always finds the current
      // callback.
      cancelCallback = callback;
      progressOverlay.Call(() => {
        progressOverlay.ActivateCancel(Cancel);
      });
    }

    /// <summary>
    /// Desactiva el botón cancelar
    /// </summary>
    public void DeactivateCancel() {
      progressOverlay.Call(() => {
        progressOverlay.DeactivateCancel();
      });
      // The callback is cleared after the button is deactivated. A later direct call to Cancel
      // then only signals the worker.
      cancelCallback = null;
    }

    /// <summary>
    /// Cancela el trabajo si está ejecutándose
    /// </summary>
    public void Cancel() {
      // CancelAsync only raises the CancellationPending flag. The job stops only if it polls
      // ShouldCancel and returns. The cancel callback runs right away, before the job has actually
      // ended.
      backgroundWorker.CancelAsync();
      if (cancelCallback != null)
        cancelCallback();
    }

    private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
      JobContext jobContext = (JobContext)e.Argument;
      jobContext.Result = jobContext.Job();

      // A null result with a pending cancellation counts as cancelled, so the callback is skipped.
      // A non-null result is still delivered even if cancellation was requested. The job only sees
      // the request if it reads ShouldCancel.
      if (jobContext.Result == null && ShouldCancel) {
        e.Cancel = true;
        return;
      }

      // The whole context is passed back rather than the bare result, so the completion handler
      // gets both the callback and the value it must receive.
      e.Result = jobContext;
    }

    private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
      progressOverlay.SetProgress(e.ProgressPercentage);
    }

    private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

      try {
        // Exceptions escaping the job, from Run with Action or from RunWithResult, arrive here and
        // are rethrown wrapped on the thread raising the completion event. Neither callback runs in
        // that case.
        if (e.Error != null)
          throw new Exception("The background job threw an exception.", e.Error);

        if (!e.Cancelled) {
          JobContext jobContext = (JobContext)e.Result;
          jobContext.Callback(jobContext.Result);
        }
      } finally {
        // Detaching here, also when the job threw, keeps handlers from piling up on the owner form
        // across successive runs.
        progressOverlay.Owner.FormClosing -= Owner_FormClosing;
        progressOverlay.Hide();
      }
    }

    private void Owner_FormClosing(object sender, FormClosingEventArgs e) {
      if (IsRunning == true)
        e.Cancel = true;
    }

  }
}
