/*
 * Turns an Android drawable-state array into pressed, enabled and checked flags and calls a
 * virtual hook for each flag that changed since the last call.
 */
namespace FenreLio.Droid
{
    class StateChangeDetector
    {
		public bool Pressed { get; private set; }
        public bool Enabled { get; private set; }
        public bool Checked { get; private set; }

        /// <summary>
        /// A flag absent from the array becomes false and unknown attributes are ignored; all flags
        /// start false, so a first call containing StateEnabled fires OnEnabledChanged.
        /// </summary>
        public void StateChange(int[] states)
        {
            bool pressed = false;
            bool enabled = false;
            bool _checked = false;

            foreach (var st in states)
            {
                switch (st)
                {
                    case Android.Resource.Attribute.StateEnabled:
                        enabled = true;
                        break;
                    case Android.Resource.Attribute.StatePressed:
                        pressed = true;
                        break;
                    case Android.Resource.Attribute.StateChecked:
                        _checked = true;
                        break;
                }
            }

            // Each hook runs after its property is updated, in the order pressed, enabled,
            // checked.
            if (Pressed != pressed)
            {
                Pressed = pressed;
                OnPressedChanged();
            }

            if (Enabled != enabled)
            {
                Enabled = enabled;
                OnEnabledChanged();
            }

            if (Checked != _checked)
            {
                Checked = _checked;
                OnCheckedChanged();
            }
		}
		protected virtual void OnPressedChanged(){}
        protected virtual void OnEnabledChanged(){}
		protected virtual void OnCheckedChanged(){}
	}
}
