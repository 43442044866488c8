// Stands in for VContainer.Unity's ComponentRegistrationBuilder: a registration of a MonoBehaviour, with DontDestroyOnLoad().
using System;

namespace VContainer.Unity
{
    public sealed class ComponentRegistrationBuilder : RegistrationBuilder
    {
        /// <summary>The GameObject made for this registration is kept across scene loads (placed at the root).</summary>
        internal bool KeepAcrossScenes;

        internal ComponentRegistrationBuilder(Type implementationType, Lifetime lifetime)
            : base(implementationType, lifetime)
        {
        }

        public ComponentRegistrationBuilder DontDestroyOnLoad()
        {
            KeepAcrossScenes = true;
            return this;
        }

        public new ComponentRegistrationBuilder As<TInterface>()
        {
            base.As(typeof(TInterface));
            return this;
        }

        public new ComponentRegistrationBuilder AsSelf()
        {
            base.AsSelf();
            return this;
        }

        public new ComponentRegistrationBuilder AsImplementedInterfaces()
        {
            base.AsImplementedInterfaces();
            return this;
        }
    }
}
