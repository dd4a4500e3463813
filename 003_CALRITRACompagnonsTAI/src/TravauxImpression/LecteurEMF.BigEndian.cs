using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CALRITRA.Compagnons.TAI.TravauxImpression
{
    partial class LecteurEMF
    {
        /// <summary>
        /// Lit une structure des tables d'une police TrueType, dont les champs sont enregistrés en big-endian.
        /// </summary>
        /// <typeparam name="T">Structure (Pack = 1) à lire.</typeparam>
        /// <param name="data">Données de la police.</param>
        /// <param name="offset">Position de la structure dans les données.</param>
        private T byteArrayToStructureBigEndian<T>(byte[] data, int offset) where T : struct
        {
            byte[] buffer = new byte[Marshal.SizeOf(typeof(T))];
            Array.Copy(data, offset, buffer, 0, buffer.Length);
            // Chaque champ est retourné pour passer à l'ordre des octets de la machine.
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Array.Reverse(buffer, Marshal.OffsetOf(typeof(T), field.Name).ToInt32(), Marshal.SizeOf(field.FieldType));
            }
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
