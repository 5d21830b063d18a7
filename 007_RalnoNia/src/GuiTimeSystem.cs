namespace RalnoNia;

public struct GuiTimeSystem
{
  private bool hasServedDeltaTimeThisFrame;
  public float Elapsed;     // accumulated frame time in seconds
  public float DeltaTime;   // frame time for the first pass, 0 for repeated passes
  public float RawDeltaTime; // raw frame time passed to BeginFrame

  public unsafe void Init(Gui gui)
  {
    // Registered on BeginPass, so DeltaTime is set before each pass runs.
    gui.InternalData.Events.BeginPass.Add(&ServeFrameTimeToFirstPass);
  }

  public void BeginFrame(double dt)
  {
    RawDeltaTime = (float)dt;
    // Elapsed sums the raw frame times as a float.
    Elapsed += RawDeltaTime;
    hasServedDeltaTimeThisFrame = false;
  }
  
  internal static void ServeFrameTimeToFirstPass(Gui gui)
  {
    // The raw frame time is handed out at most once per frame, and every other pass sees 0.
    // Time-based updates therefore advance once per frame, not once per pass.
    if (gui.State.CompletedPassCount > 0 && !gui.Time.hasServedDeltaTimeThisFrame)
    {
      gui.Time.DeltaTime = gui.Time.RawDeltaTime;
      gui.Time.hasServedDeltaTimeThisFrame = true;
    }
    else
    {
      gui.Time.DeltaTime = 0f;
    }
  }
}
