/*
 * Drives a repeating tick from a Storyboard. Attach stores the storyboard in the canvas resources
 * and starts it. Each time it completes, the handler measures the time since the previous
 * completion, raises Tick with that span and starts it again. Detach stops the cycle.
 */
namespace PelvoMex
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Windows.Media.Animation;

  public class GameLoop
  {
    private static GameLoop gameLoopInstance = new GameLoop();

    public static GameLoop Get()
    {
      return gameLoopInstance;
    }

    public GameLoop() { }

    private Canvas targetCanvas = null;
    private Storyboard storyboard;
    private DateTime lastUpdateTime = DateTime.MinValue;
    private TimeSpan deltaTime;

    public event TickDelegate Tick;

    public void Attach(Canvas canvas)
    {
      this.targetCanvas = canvas;
      this.storyboard = new Storyboard();
      canvas.Resources.Add("Gameloop", this.storyboard);
      // Seeding the timestamp here makes the first Tick's delta span from Attach rather than from
      // DateTime.MinValue.
      this.lastUpdateTime = DateTime.Now;
      this.storyboard.Completed += new EventHandler(storyboard_Completed);
      this.storyboard.Begin();
    }

    public void Detach(Canvas canvas)
    {
      // Attach must come first, since the storyboard is only created there.
      this.storyboard.Stop();
      canvas.Resources.Remove("Gameloop");
    }

    void storyboard_Completed(object sender, EventArgs e)
    {
      this.deltaTime = DateTime.Now - lastUpdateTime;
      this.lastUpdateTime = DateTime.Now;

      if(this.Tick != null)
        this.Tick(this.deltaTime);

      // Restarting is what repeats the cycle; without it Tick would fire only once.
      this.storyboard.Begin();
    }

    public delegate void TickDelegate(TimeSpan deltaTime);
  }
}
