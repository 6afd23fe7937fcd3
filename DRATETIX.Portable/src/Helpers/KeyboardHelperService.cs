/*
 * Exposes the platform's IKeyboardHelper as a lazily resolved singleton and forwards handler
 * subscriptions to its events. KeyboardHelperEventArgs carries visibility, keyboard height and a
 * needed offset.
 */
using Xamarin.Forms;
using System;

namespace DRATETIX.Portable.Helpers
{
  public class KeyboardHelperEventArgs : EventArgs
  {
    public KeyboardHelperEventArgs(bool visible, float height, float neededOffset)
    {
      Visible = visible;
      KeyboardHeight = height;
      NeededOffset = neededOffset;
    }

    public bool Visible { get; set; }

    public float KeyboardHeight { get; set; }

    public float NeededOffset { get; set; }
  }

  public static class KeyboardHelperService
  {
    /// <summary>
    /// Volatile so the double-checked lock in Instance sees a value written by another thread.
    /// </summary>
    static volatile IKeyboardHelper keyboardHelper;
    static object syncRoot = new object();

    public static IKeyboardHelper Instance
    {
      get
      {
        if(keyboardHelper == null)
        {
          lock(syncRoot)
          {
            // Checked again inside the lock so two racing first calls resolve the helper only
            // once.
            if(keyboardHelper == null)
            {
              keyboardHelper = DependencyService.Get<IKeyboardHelper>();
            }
          }
        }
        return keyboardHelper;
      }
    }

    /// <summary>
    /// Handlers go straight to the platform helper, which is resolved on the first add.
    /// </summary>
    public static event EventHandler<KeyboardHelperEventArgs> KeyboardChanged
    {
      add
      {
        Instance.KeyboardChanged += value;
      }
      remove
      {
        Instance.KeyboardChanged -= value;
      }
    }

    public static event EventHandler<float> KeyboardShown
    {
      add
      {
        Instance.KeyboardShown += value;
      }
      remove
      {
        Instance.KeyboardShown -= value;
      }
    }
  }
}
