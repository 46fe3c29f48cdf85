/*
 * Binds shader parameters to object members by name. The constructor matches each reflected member
 * of the bound object's type against the effect's parameters and keeps the pairs found; when no
 * object is given, it uses the shader's own type instead. Porting_Apply reads those members from
 * the passed object, pushes textures and floats into the effect, then applies every pass of the
 * current technique.
 */
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

public class ShaderBinding
{
    public ClassMember member;
    public EffectParameter binding;
}

public class Platform_ShaderXNA : Platform_Shader
{
    public Effect xnaEffect
    {
        get { return nativeObject as Effect; }
    }

    public Platform_ShaderXNA(object pNativeObject, object pBoundObject) : base(pNativeObject)
    {
        boundObject = pBoundObject;
        if (pBoundObject != null)
        {
            foreach (ClassMember m in Platform_Code.GetMembers(pBoundObject.GetType()))
            {
                EffectParameter par = xnaEffect.Parameters.FirstOrDefault(x => x.Name == m.name);
                if (par != null)
                    bindings.Add(new ShaderBinding { member = m, binding = par });
            }
        }
        else
        {
            foreach (ClassMember m in Platform_Code.GetMembers(GetType()))
            {
                EffectParameter par = xnaEffect.Parameters.FirstOrDefault(x => x.Name == m.name);
                if (par != null)
                    bindings.Add(new ShaderBinding { member = m, binding = par });
            }
        }
    }

    public override void Porting_Apply(object pBind)
    {
        foreach(ShaderBinding bind in bindings)
        {
            object val = bind.member.GetValue(pBind);
            // Values of any other type are left unset on the effect.
            if (val is Microsoft.Xna.Framework.Graphics.Texture)
                bind.binding.SetValue(val as Microsoft.Xna.Framework.Graphics.Texture);
            else if (val is float)
                bind.binding.SetValue((float)val);
        }
        foreach (EffectPass pass in xnaEffect.CurrentTechnique.Passes)
            pass.Apply();
    }
}
