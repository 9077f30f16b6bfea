// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Effect and its parameters, techniques and passes (renderer stand-in: values are kept, nothing is drawn).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect
    {
        private readonly EffectParameterCollection parameters = new EffectParameterCollection();

        internal Effect()
        {
            CurrentTechnique = new EffectTechnique();
        }

        public EffectParameterCollection Parameters { get { return parameters; } }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public sealed class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection()
        {
        }

        public EffectParameter this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                EffectParameter parameter;
                // An unknown name gets a new parameter, unlike XNA, which returns null for a name
                // the effect does not declare.
                if (!parameters.TryGetValue(name, out parameter))
                {
                    parameter = new EffectParameter();
                    parameters[name] = parameter;
                }
                return parameter;
            }
        }
    }

    public sealed class EffectParameter
    {
        internal EffectParameter()
        {
        }

        internal object Value { get; private set; }

        /// <summary>
        /// No overload checks the value against a declared parameter type, which XNA does.
        /// </summary>
        public void SetValue(bool value) { Value = value; }
        public void SetValue(float value) { Value = value; }
        public void SetValue(int value) { Value = value; }
        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(Vector3 value) { Value = value; }
        public void SetValue(Vector4 value) { Value = value; }
        public void SetValue(Texture value) { Value = value; }
        public void SetValue(float[] value) { Value = value == null ? null : (float[])value.Clone(); }
        public void SetValue(Matrix[] value) { Value = value == null ? null : (Matrix[])value.Clone(); }
        public void SetValue(Vector4[] value) { Value = value == null ? null : (Vector4[])value.Clone(); }
    }

    public sealed class EffectTechnique
    {
        private readonly EffectPassCollection passes = new EffectPassCollection();

        internal EffectTechnique()
        {
        }

        public EffectPassCollection Passes { get { return passes; } }
    }

    public sealed class EffectPassCollection
    {
        /// <summary>
        /// Each technique has exactly one pass here, whatever the effect, whereas XNA lists the
        /// passes that the effect file declares.
        /// </summary>
        private readonly EffectPass[] passes = { new EffectPass() };

        internal EffectPassCollection()
        {
        }

        public EffectPass this[int index]
        {
            get
            {
                if (index < 0 || index >= passes.Length)
                    throw new ArgumentOutOfRangeException("index");
                return passes[index];
            }
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass()
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }
}
