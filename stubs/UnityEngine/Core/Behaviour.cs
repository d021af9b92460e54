// Stand-in for UnityEngine.Behaviour (a component that can be enabled and disabled).
namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        internal bool enabledSelf = true;

        public bool enabled
        {
            get => enabledSelf;
            set { if (enabledSelf == value) return; enabledSelf = value; if (go != null) Engine.Refresh(this); }
        }

        internal override bool enabledFlag => enabledSelf;
    }
}
