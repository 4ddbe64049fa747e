using System;
using System.ComponentModel;
using System.Management;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib
{
    /// <summary>
    /// This WMI base is the basis for WMI class representatives. It can be
    /// the every class representing WMI class or special inheritance cases
    /// which extend class/command functionality.
    /// </summary>
    public abstract class WmiClassBase
    {
        /// <summary>
        /// Expected class name, and the value ManagementClassName falls back to whenever the
        /// object's own __CLASS is unavailable.
        /// </summary>
        String CreatedClassName;

        /// <summary>
        /// Constructor that initializes the object.
        /// </summary>
        /// <param name="theObject">Reference to the base management object.</param>
        /// <param name="createdClassName">Type string to check against</param>
        public WmiClassBase(ManagementBaseObject theObject, String createdClassName)
        {
            // Must be set before the check, because CheckIfProperClass compares against
            // ManagementClassName, which returns this value while curObj is still null.
            CreatedClassName = createdClassName;
            if (CheckIfProperClass(theObject) == true)
            {
                embeddedObj = theObject;
                // curObj is assigned only after the check passes. If it were set first,
                // ManagementClassName would return the object's own __CLASS and the check would
                // always match.
                curObj = embeddedObj;
            }
            else
            {
                // A null object also ends here, since the check returns false for null.
                throw new ArgumentException("The class name does not match.");
            }

        }

        /// <summary>
        /// Gets the class name for the WMI class.
        /// </summary>
        [
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public System.String ManagementClassName
        {
            // Once an object is embedded, this returns its actual __CLASS, which can be a subclass
            // of the expected name. A null or empty __CLASS falls back to CreatedClassName.
            get
            {
                System.String strRet = CreatedClassName;
                if (curObj != null)
                    if (curObj.ClassPath != null)
                    {
                        strRet = ((System.String)(curObj["__CLASS"]));
                        if (((strRet == null) || (strRet == String.Empty)))
                            strRet = CreatedClassName;
                    }
                return strRet;
            }
        }

        /// <summary>
        /// Gets the embedded object.
        /// </summary>
        protected System.Management.ManagementBaseObject curObj;

        private System.Management.ManagementBaseObject embeddedObj;


        /// <summary>
        /// Accepts the object if its own class, or any class in its __DERIVATION ancestry, equals
        /// the expected name, ignoring case. Example: __CLASS "B" with __DERIVATION {"A"} passes
        /// for the expected name "a" and fails for "C". Null returns false.
        /// </summary>
        bool CheckIfProperClass(ManagementBaseObject theObj)
        {
            if (theObj != null)
            {
                if (String.Compare(((System.String)(theObj["__CLASS"])),
                    ManagementClassName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    return true;
                else
                {
                    // If there is no ancestry the value is null and the object is rejected.
                    System.Array parentClasses = ((System.Array)(theObj["__DERIVATION"]));
                    if (parentClasses != null)
                    {
                        int count = 0;
                        for (count = 0; count < parentClasses.Length; count++)
                        {
                            if (String.Compare(((System.String)(parentClasses.GetValue(count))),
                                ManagementClassName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                                return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Represents an embedded object to get basic management information.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public class ManagementSystemProperties
        {
            /// <summary>
            /// Each property reads this object on every call, so later changes to the wrapped
            /// object show through.
            /// </summary>
            private ManagementBaseObject PrivateLateBoundObject;

            public ManagementSystemProperties(ManagementBaseObject ManagedObject)
            {
                PrivateLateBoundObject = ManagedObject;
            }

            /// <summary>
            /// Gets the __GENUS embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.Int32 GENUS
            {
                get
                {
                    // Unboxing to Int32 throws if the property value is null. The string
                    // properties below return null instead.
                    return ((System.Int32)(PrivateLateBoundObject["__GENUS"]));
                }
            }

            /// <summary>
            /// Gets the __CLASS embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.String CLASS
            {
                get
                {
                    return ((System.String)(PrivateLateBoundObject["__CLASS"]));
                }
            }

            /// <summary>
            /// Gets the __SUPERCLASS embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.String SUPERCLASS
            {
                get
                {
                    return ((System.String)(PrivateLateBoundObject["__SUPERCLASS"]));
                }
            }

            /// <summary>
            /// Gets the __DYNASTY embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.String DYNASTY
            {
                get
                {
                    return ((System.String)(PrivateLateBoundObject["__DYNASTY"]));
                }
            }

            /// <summary>
            /// Gets the __RELPATH embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.String RELPATH
            {
                get
                {
                    return ((System.String)(PrivateLateBoundObject["__RELPATH"]));
                }
            }

            /// <summary>
            /// Gets the __PROPERTY_COUNT embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.Int32 PROPERTY_COUNT
            {
                get
                {
                    return ((System.Int32)(PrivateLateBoundObject["__PROPERTY_COUNT"]));
                }
            }

            /// <summary>
            /// Gets the __DERIVATION embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.String[] DERIVATION
            {
                get
                {
                    // A direct cast: a value that is not a string array throws
                    // InvalidCastException, and null stays null.
                    return ((System.String[])(PrivateLateBoundObject["__DERIVATION"]));
                }
            }

            /// <summary>
            /// Gets the __SERVER embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.String SERVER
            {
                get
                {
                    return ((System.String)(PrivateLateBoundObject["__SERVER"]));
                }
            }

            /// <summary>
            /// Gets the __NAMESPACE embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.String NAMESPACE
            {
                get
                {
                    return ((System.String)(PrivateLateBoundObject["__NAMESPACE"]));
                }
            }

            /// <summary>
            /// Gets the __PATH embedded property.
            /// </summary>
            [
                Browsable(true)
            ]
            public System.String PATH
            {
                get
                {
                    return ((System.String)(PrivateLateBoundObject["__PATH"]));
                }
            }
        }
    }
}
