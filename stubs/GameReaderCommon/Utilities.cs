// Stand-in for the dashboard host program's SDK helpers, logging and virtual keyboard.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GameReaderCommon
{
    public static class DictionnaryExtensions
    {
        /// <summary>
        /// The value of the key, or the default when the key is null or missing.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (key == null || !dictionary.TryGetValue(key, out TValue value))
                return default(TValue);
            return value;
        }
    }

    public static class GeometryUtilities
    {
        public static double RadianToDegree(double angle)
        {
            return angle * 180.0 / Math.PI;
        }
    }

    public static class SharedMemoryHelper
    {
        /// <summary>
        /// Fills each null array field of the boxed struct to its MarshalAs SizeConst, nested
        /// structs included.
        /// </summary>
        public static void FillSharedMemory(ref object value)
        {
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type type = field.FieldType;
                if (type.IsArray)
                {
                    var marshal = field.GetCustomAttribute<MarshalAsAttribute>();
                    if (field.GetValue(value) == null && marshal != null)
                        field.SetValue(value, Array.CreateInstance(type.GetElementType(), marshal.SizeConst));
                }
                else if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
                {
                    object inner = field.GetValue(value);
                    FillSharedMemory(ref inner);
                    field.SetValue(value, inner);
                }
            }
        }
    }

    /// <summary>
    /// Sends received packets unchanged to other endpoints.
    /// </summary>
    public class UDPFordarder
    {
        private readonly UdpClient client = new UdpClient();

        public List<IPEndPoint> ForwardTargets { get; set; } = new List<IPEndPoint>();

        public void Forward(byte[] buffer)
        {
            foreach (IPEndPoint target in ForwardTargets ?? new List<IPEndPoint>())
            {
                client.Send(buffer, buffer.Length, target);
            }
        }
    }
}

namespace SimHub.Logging
{
    public static class Current
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine("ERROR " + message);
        }
    }
}

namespace InputManager
{
    /// <summary>
    /// Keyboard stand-in: prints each key press instead of sending it to the focused window.
    /// </summary>
    public static class VirtualKeyboard
    {
        public static void KeyPress(System.Windows.Forms.Keys key, int ms)
        {
            Console.WriteLine("KeyPress " + key + " " + ms + "ms");
        }
    }
}
