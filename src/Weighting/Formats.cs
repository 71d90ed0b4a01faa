  /*
   * Times a block: it notes DateTime.Now when built and, when disposed, writes the label and the
   * elapsed milliseconds to Console, which MainForm may send to TextWriter.Null.
   */
  using System;

  namespace Weighting {

  class Formats:IDisposable
  {
    public string Label;
    public DateTime StartTime;

    public Formats(string label)
    {
      Label = label;
      DateTime now = DateTime.Now;
      StartTime = now;
    }

    void Report()
    {
      TimeSpan elapsed = DateTime.Now - StartTime;
      Console.WriteLine("{0} {1}", Label, elapsed.TotalMilliseconds);
    }

    protected virtual void Dispose(bool disposing)
    {

      if (disposing)
        Report();

    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }

  } //Weighting
