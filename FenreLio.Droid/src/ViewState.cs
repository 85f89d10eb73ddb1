using System;

namespace FenreLio.Droid
{
	/// <summary>Визуальное состояние контрола: включается и выключается анимацией</summary>
	/// <typeparam name="TState">тип состояния</typeparam>
	/// <typeparam name="TView">контрол</typeparam>
	public abstract class ViewState<TState, TView> : IDisposable
	{
		/// <summary>Анимация смены состояния</summary>
		Android.Animation.Animator animator;

		/// <summary>Анимация включённого состояния</summary>
		Android.Animation.Animator runAnimator;

		/// <summary>
		/// Blocks only the start of a new run animation. A smooth change already in progress still
		/// completes and raises ChangeComplete.
		/// </summary>
		bool disposed;

		protected ViewState(TState type, TView view, bool isOn = false)
		{
			this.Type = type;
			this.View = view;
			this.IsOn = isOn;
		}

		public TState Type { get; private set; }

		public TView View { get; private set; }

		/// <summary>Состояние применено</summary>
		public bool IsOn { get; private set; }

		public long Duration { get; set; }

		public long StartDelay { get; set; }

		/// <summary>Плавная смена состояния завершена</summary>
		public event Action<ViewState<TState, TView>> ChangeComplete;

		protected abstract Android.Animation.Animator GetOnAnimator();

		protected abstract Android.Animation.Animator GetOffAnimator();

		/// <summary>Анимация, которая идёт, пока состояние включено</summary>
		protected abstract Android.Animation.Animator GetRunAnimator();

		/// <summary>Включить/выключить без анимации</summary>
		public virtual void SetFast(bool on)
		{
			// Raises no ChangeComplete and starts no run animation, even when switching on.
			this.CancelAnimators();
			this.IsOn = on;
		}

		/// <summary>Включить/выключить с анимацией, по окончании ChangeComplete</summary>
		public virtual void SetSmooth(bool on)
		{
			this.CancelAnimators();
			var anim = on ? this.GetOnAnimator() : this.GetOffAnimator();
			// When a subclass returns no animator, the change applies immediately and still raises
			// ChangeComplete.
			if (anim == null)
			{
				this.Complete(on);
				return;
			}

			this.animator = anim;
			anim.StartDelay = this.StartDelay;
			anim.AnimationEnd += (s, e) =>
			{
				// Canceling an animator also raises AnimationEnd. An animator replaced or
				// cancelled by a later SetSmooth or SetFast must not apply its stale target state.
				if (this.animator != anim)
					return;
				this.animator = null;
				this.Complete(on);
			};
			anim.Start();
		}

		void Complete(bool on)
		{
			this.IsOn = on;
			// The run animation plays only in the on state and never after Dispose.
			if (on && !this.disposed)
			{
				this.runAnimator = this.GetRunAnimator();
				if (this.runAnimator != null)
					this.runAnimator.Start();
			}
			this.ChangeComplete?.Invoke(this);
		}

		void CancelAnimators()
		{
			this.CancelRunAnimator();
			var anim = this.animator;
			// The field is cleared before Cancel, so the AnimationEnd raised by Cancel sees a
			// different animator and skips Complete.
			this.animator = null;
			if (anim != null)
				anim.Cancel();
		}

		void CancelRunAnimator()
		{
			if (this.runAnimator != null)
			{
				this.runAnimator.Cancel();
				this.runAnimator = null;
			}
		}

		/// <summary>Начатая смена состояния доводится до конца (контрол ждёт ChangeComplete), останавливается анимация включённого состояния и больше не запускается</summary>
		public virtual void Dispose()
		{
			// The transition animator is deliberately not cancelled, so a pending ChangeComplete
			// still arrives.
			this.disposed = true;
			this.CancelRunAnimator();
		}
	}
}
