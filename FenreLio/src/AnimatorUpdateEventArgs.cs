/*
 * Event arguments that carry the IAnimator given to the constructor to event handlers.
 */
using System;

namespace FenreLio
{
	public class AnimatorUpdateEventArgs : EventArgs
	{
        public AnimatorUpdateEventArgs(IAnimator animation)
        {
            Animation=animation;
        }

        public IAnimator Animation { get; private set; }
    }
}
