using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;

namespace Predestination
{
    /// <summary>
    /// MonoGame's structs are not [Serializable] as XNA's were, nor is .NET's Random (with the types
    /// that hold its state). Saves and planet caches give their BinaryFormatter this selector, which
    /// stores each of these field by field.
    /// </summary>
    public class SerializationSurrogates : SurrogateSelector, ISerializationSurrogate
    {
        static readonly Type[] types = { typeof(Vector2), typeof(Vector3), typeof(Vector4), typeof(Color), typeof(Matrix), typeof(Rectangle), typeof(Point), typeof(Quaternion), typeof(BoundingSphere), typeof(BoundingBox), typeof(Plane), typeof(Ray), typeof(Microsoft.Xna.Framework.Graphics.VertexPositionColor) };

        public SerializationSurrogates()
        {
            foreach (Type type in types.Concat(typeof(Random).GetNestedTypes(BindingFlags.NonPublic)).Append(typeof(Random)))
                AddSurrogate(type, new StreamingContext(StreamingContextStates.All), this);
        }

        static FieldInfo[] Fields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            foreach (FieldInfo field in Fields(obj.GetType()))
                info.AddValue(field.Name, field.GetValue(obj));
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            foreach (FieldInfo field in Fields(obj.GetType()))
                field.SetValue(obj, info.GetValue(field.Name, field.FieldType));
            return obj;
        }
    }
}
