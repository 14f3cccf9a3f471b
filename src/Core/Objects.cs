using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SollaLin.Core {
    /// <summary>
    /// helper functions for c# objects
    /// </summary>
    public static class Objects {
        /// <summary>
        /// Reads a struct from byte stream
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        public static T ReadStruct<T>(Stream s) where T : struct {
            // Reads exactly one record from the current position and leaves the stream just past
            // it.
            return ReadStructs<T>(s, 1)[0];
        }

        /// <summary>
        /// reads structs from a stream on specified position
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s">The stream.</param>
        /// <param name="position">The position.</param>
        /// <param name="count">The count.</param>
        /// <returns>
        /// array of structs
        /// </returns>
        public static T[] ReadStructs<T>(Stream s, int position, int count) where T : struct {
            // Seeks to an absolute position first, so this overload requires a seekable stream.
            s.Position = position;
            return ReadStructs<T>(s, count);
        }

        /// <summary>
        /// Reads an array of structs from a stream
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s">stream</param>
        /// <param name="count">number of structs to read</param>
        /// <returns></returns>
        public static unsafe T[] ReadStructs<T>(Stream s, int count) where T : struct {
            // some vars
            Type type = typeof(T);
            // The size comes from the marshaled layout, not the managed size, so MarshalAs
            // attributes decide how many bytes each record consumes.
            int size = Marshal.SizeOf(type);

            // the requested data has to fit into the stream
            if (count < 0) throw new ArgumentOutOfRangeException("count");
            // The size check only applies to seekable streams; on other streams the read below
            // throws when the data ends early. The cast to long keeps count * size from
            // overflowing int.
            if (s.CanSeek && (long)count * size > s.Length - s.Position) throw new EndOfStreamException();

            // create some buffers
            byte[] t = new byte[size];
            // count 0 returns an empty array without touching the stream.
            T[] structs = new T[count];

            // read structs
            for (int i = 0; i < count; i++) {
                // read data; Read may return fewer bytes than asked, so it is repeated until the
                // record is full
                for (int read = 0, n; read < size; read += n)
                    if ((n = s.Read(t, read, size - read)) == 0) throw new EndOfStreamException();

                // pin byte pointer
                fixed (byte* p = t) {
                    // to T
                    structs[i] = (T)Marshal.PtrToStructure(new IntPtr(p), type);
                }
            }

            return structs;
        }

        /// <summary>
        /// prints the public fields of a class instance
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public static string PrintFields(object o) {
            // Only public instance fields are listed, not properties.
            Type t = o.GetType();
            StringBuilder sb = new StringBuilder();
            // The hash code helps tell instances of the same type apart in the output.
            sb.AppendLine(String.Format("{0} ({1})", t.Name, o.GetHashCode()));
            sb.AppendLine("========================");

            // Values print through their ToString, and a null value prints as empty text.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                // Names are padded to 29 characters so the values line up in one column.
                sb.AppendLine(f.Name.PadRight(29) + " " + f.GetValue(o));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Finds all classes within the assembly of the specified type which implement that type
        /// Important: the implementing classes must have a public parameterless constructor.
        /// </summary>
        /// <typeparam name="T">type to search for</typeparam>
        /// <returns></returns>
        public static IEnumerable<T> FindImplementations<T>() {
            // Only the assembly that declares T is searched, so implementations in other
            // assemblies are never found.
            Type type = typeof(T);

            // enumerate classes
            foreach (Type t in type.Assembly.GetTypes()) {
                // if assignable
                if (type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface) {
                    // create instance
                    yield return (T)Activator.CreateInstance(t);
                }
            }
        }
    }
}
