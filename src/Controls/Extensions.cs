/*
 * Runs an action on a control's UI thread: queued from other threads, called directly on the
 * owning thread.
 */
using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public static class Extensions
    {

        public  static void InvokeIfNeeded<T>(this System.Windows.Forms.Control ctl,Action<T> doit, T obj)
        {
            if (ctl.InvokeRequired)
            {

                // BeginInvoke returns without waiting, so doit runs later.
                ctl.BeginInvoke(new Handler (() => { doit(obj); }));
             
            }
            else
            {

                doit(obj);
            }
        }

 
    }
    }
