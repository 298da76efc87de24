using IXVEVO.FunctionDiscoveryCOMInterop;
using IXVEVO.FunctionDiscoveryCOMInterop.PropVariant;
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.FunctionDiscovery
{
    /// <summary>
    /// Wraps a Function Discovery COM object that is created on the first Discover call. Dispose
    /// nulls the field after releasing it, so repeat calls do nothing.
    /// </summary>
    internal class FunctionDiscovery : IDisposable
    {
        #region Constructors

        public FunctionDiscovery()
        {
        }

        ~FunctionDiscovery()
        {
            Dispose();
        }

        #endregion Constructors

        #region Public Methods

        public void Dispose()
        {
            if (m_FunctionDiscovery != null)
            {
                Marshal.ReleaseComObject(m_FunctionDiscovery);
                m_FunctionDiscovery = null;
            }
        }

        /// <summary>
        /// Returns the first PnP printer whose serial number property starts with serialNumber.
        /// Returns null when the input is blank, nothing matches, or a COM step fails. A class that
        /// cannot be created throws from the factory rather than returning null.
        /// </summary>
        public DiscoveredPrinterData Discover(string serialNumber)
        {
            DiscoveredPrinterData printerData = null;

            // Blank or whitespace-only input returns null before any COM object is created.
            if (string.IsNullOrEmpty(serialNumber) || string.IsNullOrWhiteSpace(serialNumber))
            {
                return printerData;
            }

            if (m_FunctionDiscovery == null)
            {
                m_FunctionDiscovery = FunctionDiscoveryFactory.CreateInstance();
            }

            int hr = 0;
            object obj = null;
            IFunctionInstanceCollectionQuery instanceQuery = null;

            object objFunctionInstanceCollection = null;
            IFunctionInstanceCollection functionInstances = null;

            object objFunctionInstance = null;
            IFunctionInstance functionInstance = null;

            object objPropertyStore = null;
            IPropertyStore pPStore = null;
            int count = 0;

            // Each step runs only when the previous HRESULT was S_OK. Whatever stage fails, the
            // references obtained so far are released together at the end.
            if ((hr = m_FunctionDiscovery.CreateInstanceCollectionQuery(
                FunctionDiscoveryConfigData.FCTN_CATEGORY_PNP, // function category to search for
                null, // Search in all the scopes 
                true, // Include subcategories in the search
                System.IntPtr.Zero,
                out System.IntPtr pData,
                out obj)) == S_OK)
            {
                instanceQuery = obj as IFunctionInstanceCollectionQuery;

                {// Specify the device category property as printer
                    // Narrows the query by the device category key, using the printer category
                    // string as the value.
                    PROPVARIANT containsPropertyValuePrinter = new PROPVARIANT
                    {
                        Vt = VarEnum.VT_VECTOR | VarEnum.VT_LPWSTR,
                        Value = FunctionDiscoveryConfigData.PNPX_DEVICECATEGORY_PRINTER
                    };
                    PropertyKey deviceCategoryKey = FunctionDiscoveryConfigData.PKEY_PNPX_DeviceCategory;

                    if ((hr = instanceQuery.AddPropertyConstraint(
                            ref deviceCategoryKey,
                            ref containsPropertyValuePrinter,
                            PropertyConstraint.QC_EXISTS)) == S_OK)
                    {
                        // The cast comes before the hr check, so the release at the end still sees
                        // any object Execute returned.
                        hr = instanceQuery.Execute(out objFunctionInstanceCollection);
                        functionInstances = objFunctionInstanceCollection as IFunctionInstanceCollection;

                        if (hr == S_OK)
                        {
                            if ((hr = functionInstances.GetCount(out count)) == S_OK)
                            {
                                // for each function instance retrieved, until the printer is found
                                for (int i = 0; (S_OK == hr) && (i < count) && (printerData == null); i++)
                                {
                                    // release the previous instance and its property store before the next
                                    if (functionInstance != null)
                                        Marshal.ReleaseComObject(functionInstance);
                                    if (pPStore != null)
                                        Marshal.ReleaseComObject(pPStore);
                                    pPStore = null;

                                    // A non-matching instance leaves printerData null and hr at
                                    // S_OK, so the loop moves on. A failed Item or
                                    // OpenPropertyStore stops it.
                                    hr = functionInstances.Item(i, out objFunctionInstance);
                                    functionInstance = objFunctionInstance as IFunctionInstance;

                                    if (hr == S_OK)
                                    {
                                        hr = functionInstance.OpenPropertyStore(0, out objPropertyStore);
                                        pPStore = objPropertyStore as IPropertyStore;

                                        if (hr == S_OK)
                                        {
                                            // The bool result is not checked. Only a non-null
                                            // printerData ends the loop.
                                            GetPrinterProperties(out printerData, pPStore, serialNumber);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only the last instance and store are still held here. Earlier ones were released at
            // the top of each iteration.
            if (instanceQuery != null)
                Marshal.ReleaseComObject(instanceQuery);
            if (functionInstances != null)
                Marshal.ReleaseComObject(functionInstances);
            if (functionInstance != null)
                Marshal.ReleaseComObject(functionInstance);
            if (pPStore != null)
                Marshal.ReleaseComObject(pPStore);

            return printerData;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// True when the store holds a string serial number that starts with serialNumber and
        /// serialNumber is 10 to 14 characters long. Example: "ABCDE12345" (10 chars) matches
        /// "ABCDE12345XY", while a 9 or 15 character input never matches. StartsWith(string)
        /// compares case-sensitively using the current culture. The scan stops at the first match
        /// or the first failed store call.
        /// </summary>
        private bool MatchSerialNumber(IPropertyStore pPStore, string serialNumber)
        {
            bool bRet = false;

            if (pPStore != null)
            {
                int hr = S_OK;
                uint count = 0;
                hr = pPStore.GetCount(ref count);

                for (uint i = 0; (S_OK == hr) && (i < count) && (bRet == false); i++)
                {
                    PropertyKey pk = new PropertyKey();
                    hr = pPStore.GetAt(i, ref pk);

                    if (S_OK == hr)
                    {
                        PROPVARIANT pv = new PROPVARIANT();
                        hr = pPStore.GetValue(ref pk, ref pv);

                        if ((S_OK == hr) &&
                            pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_PNPX_SerialNumber) &&
                            pv.Vt == VarEnum.VT_LPWSTR)
                        {
                            string PrinterSerialNumber = pv.Value;
                            if ((serialNumber.Length >= 10) && (serialNumber.Length <= 14) && (PrinterSerialNumber.StartsWith(serialNumber)))
                            {
                                bRet = true;
                            }
                        }
                    }
                }
            }

            return bRet;
        } // MatchSerialNumber()

        /// <summary>
        /// hr starts non-zero, so a non-matching store returns false with printerData null. Any
        /// failed GetAt or GetValue stops the scan and discards the partly filled object. Keys not
        /// listed, and values of other variant types, are skipped and leave that property null.
        /// </summary>
        private bool GetPrinterProperties(out DiscoveredPrinterData printerData, IPropertyStore pPStore, string serialNumber)
        {
            int hr = -1;
            printerData = null;

            // See if the printer serial number matches
            if (MatchSerialNumber(pPStore, serialNumber))
            {
                uint count = 0;
                hr = pPStore.GetCount(ref count);

                // create the discovered printer object
                printerData = new DiscoveredPrinterData();

                if (printerData != null)
                {
                    // for each value on the printer store
                    for (uint i = 0; (S_OK == hr) && (i < count); i++)
                    {
                        PropertyKey pk = new PropertyKey();
                        hr = pPStore.GetAt(i, ref pk);

                        if (S_OK == hr)
                        {
                            PROPVARIANT pv = new PROPVARIANT();
                            hr = pPStore.GetValue(ref pk, ref pv);

                            if (S_OK == hr)
                            {
                                if (pv.Vt == VarEnum.VT_LPWSTR)
                                {
                                    string value = pv.Value;

                                    if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_Device_FriendlyName))
                                    {
                                        printerData.DeviceFriendlyName = value;
                                    }
                                    else if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_Device_LocationInfo))
                                    {
                                        printerData.LocationInfo = value;
                                    }
                                    else if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_DeviceDisplay_Manufacturer))
                                    {
                                        printerData.Manufacturer = value;
                                    }
                                    else if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_DeviceDisplay_ModelNumber))
                                    {
                                        printerData.ModelNumber = value;
                                    }
                                    else if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_PNPX_PresentationUrl))
                                    {
                                        printerData.PresentationUrl = value;
                                    }
                                    else if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_DeviceDisplay_FriendlyName))
                                    {
                                        printerData.PnpFriendlyName = value;
                                    }
                                    else if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_PNPX_SerialNumber))
                                    {
                                        printerData.SerialNumber = value;
                                    }
                                    else if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_PNPX_GlobalIdentity))
                                    {
                                        printerData.Uuid = value;
                                    }
                                }
                                else if (pv.Vt == (VarEnum.VT_VECTOR | VarEnum.VT_LPWSTR))
                                {
                                    // These two keys are read only as string vectors. A
                                    // single-string value for them reaches the branch above, which
                                    // has no case for them.
                                    if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_PNPX_IpAddress) ||
                                        pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_PNPX_XAddrs))
                                    {
                                        if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_PNPX_IpAddress))
                                        {
                                            printerData.IpAddress = pv.Values;
                                        }
                                        else if (pk.IsEqualTo(FunctionDiscoveryConfigData.PKEY_PNPX_XAddrs))
                                        {
                                            printerData.PnpXAddrs = pv.Values;
                                        }
                                    }
                                }
                            }
                        }
                    }
                } // if
            } // if

            // reset if necessary
            if (hr != S_OK)
            {
                printerData = null;
            }

            return (hr == S_OK);
        } // GetPrinterProperties()

        #endregion Private Methods

        #region Private Fields

        /// <summary>
        /// Only the COM success value 0 counts. Other success codes such as S_FALSE are treated as
        /// failure.
        /// </summary>
        private int S_OK = 0;
        private IFunctionDiscovery m_FunctionDiscovery;
        #endregion Private Fields
    } // class FunctionDiscovery

    /// <summary>
    /// Every property stays null unless the store returned that key with the expected variant type.
    /// </summary>
    internal class DiscoveredPrinterData
    {
        public DiscoveredPrinterData() { }

        #region Public Properties


        public string DeviceFriendlyName { get; set; }

        public string LocationInfo { get; set; }

        public string Manufacturer { get; set; }

        public string ModelNumber { get; set; }

        public string PresentationUrl { get; set; }

        public string PnpFriendlyName { get; set; }

        public string SerialNumber { get; set; }

        public string[] IpAddress { get; set; }

        public string Uuid { get; set; }

        public string[] PnpXAddrs { get; set; }

        #endregion Public Properties
    } // class DiscoveredPrinterData
} // namespace IXVEVO.FunctionDiscovery
