/*
 * Typed value payloads for header fields. Each subclass reads its value in SerializePayload and
 * stores it untyped through SetValue; GetValue casts it back to the subclass's type. GetType gives
 * the short type label that ToString prints. MslNode.CreateBlank builds StringMslPayload for text
 * fields and DateMslPayload for date fields.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using ViSuSerializing;

namespace Script.Pov.IO.MslImport
{
    public abstract class ProviderMslPayload<T> : GenericMslPayload
    {
        public ProviderMslPayload<T>.NullProvider NULL_PROVIDER = new NullProvider();
        /// <summary>
        /// The value is held as object and each subclass casts it when read, so reading before any
        /// value is set throws.
        /// </summary>
        private object m_value;

        public ProviderMslPayload(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType eBlock, long iMin, long iMax)
            : base(eBlock, iMin, iMax)
        {
        }
        public ProviderMslPayload([NotNull] ProviderMslPayload<T> pSrc) : base(pSrc)
        {
        }

        public abstract T GetValue();
        /// <summary>
        /// Hides object.GetType on these payloads and returns a label such as STRING or INT64:DATE.
        /// </summary>
        public abstract string GetType();
        /// <summary>
        /// Stores the value and always returns true, so the serialize overrides that call it
        /// succeed once the bytes are read.
        /// </summary>
        public bool SetValue(object value, bool bInformWorld)
        {
            // bInformWorld is not used here.
            m_value = value;
            return true;
        }

        protected object GetValueDirect()
        {
            return m_value;
        }
        public override string ToString()
        {
            return string.Format("{0} {1} {2}", base.ToString(), GetType(), GetValue());
        }

     
       
        /// <summary>
        /// Static helpers that return an empty stream and a fixed label.
        /// </summary>
        public class NullProvider {
            
            public static Stream GetAllPropertiesStream() {
                return Stream.Null;
            }

            public static string ContextDependentType() {
                return "NullProvider";
            }
        }

        /// <summary>
        /// Holds a single typed value of its own; SetValue stores it and returns true.
        /// </summary>
        public class SingleProvider<T1> {
            private T1 m_value;

            public Stream GetAllPropertiesStream() {
                return (Stream.Null);
            }

            public string ContextDependentType() {
                return ("StringProvider");
            }

            public T1 GetValue() {
                return m_value;
            }

            public bool SetValue(T1 newValue, bool bInformWorld) {
                try {
                    m_value = newValue;
                    return (true);
                } catch (Exception) {
                    Debug.LogError("error");
                }

                return (false);
            }
        }

        public class LongMslPayload : ProviderMslPayload<long> {
            public LongMslPayload(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType eType, long iMin, long iMax)
                : base(eType, iMin, iMax) {
            }

            public LongMslPayload(ProviderMslPayload<long>.LongMslPayload pSrc) : base(pSrc) {
            }

            public override long GetValue() {
                // Unboxing throws NullReferenceException when no value has been read yet.
                return (long)GetValueDirect();
            }

            protected override bool SerializePayload(BinaryReaderFromJava dis) {
                // The whole payload is one 8-byte integer.
                return SetValue(dis.ReadInt64(), false);
            }

            public override string GetType() {
                return ("INT64");
            }
        }

        public class DateMslPayload : LongMslPayload {

            public DateMslPayload(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType eType, long iMin, long iMax)
                : base(eType, iMin, iMax) {
            }

            public DateMslPayload(ProviderMslPayload<long>.DateMslPayload pSrc) : base(pSrc) {
            }

            /// <summary>
            /// The stored long is taken as DateTime ticks, and the same number comes back; a value
            /// outside DateTime's tick range throws ArgumentOutOfRangeException.
            /// </summary>
            public override long GetValue() {
                var dateTime = new DateTime(((long)GetValueDirect()));
                return dateTime.Ticks;
            }

            public override string ToString() 
            {
                // Prints the tick value, then the formatted date.
                return base.ToString() + " " + new DateTime(GetValue());
            }

            public override string GetType() {
                // Yields INT64:DATE.
                return base.GetType() + ":DATE";
            }
        }

        public class StringMslPayload : ProviderMslPayload<string>
        {
            public StringMslPayload(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType eType, long iMin, long iMax)
                : base(eType, iMin, iMax)
            {
            }

            public StringMslPayload(ProviderMslPayload<string>.StringMslPayload pSrc) : base(pSrc)
            {
            }

            public override string GetValue()
            {
                // Throws if no string has been set.
                return ((string)GetValueDirect()).ToString();
            }

            protected override bool SerializePayload(BinaryReaderFromJava dis)
            {
                // The string is read before the base content; since SetValue returns true, the
                // base read always follows.
                return SetValue(dis.ReadString(), false) &&
                    base.SerializePayload(dis);
            }


            public override string GetType()
            {
                return "STRING";
            }
        }
    }
}
