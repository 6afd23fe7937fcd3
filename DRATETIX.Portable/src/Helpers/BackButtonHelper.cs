/*
 * Lets any code raise BackButtonPressed for its subscribers, passing a null sender and empty event
 * args.
 */
using System;

namespace DRATETIX.Portable.Helpers
{
  public class BackButtonHelper
  {
    public event EventHandler BackButtonPressed;

    public void FireBackButtonPressed()
    {
      if(BackButtonPressed != null)
      {
        BackButtonPressed(null, new EventArgs());
      }
    }
  }
}
