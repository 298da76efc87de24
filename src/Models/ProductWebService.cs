/*
 * Fills in missing product details on a printer device from a product-ID web service, reached
 * through the reflection helpers in CommonUtils. GetProductImageFileFromPIDS sends the device's
 * product number and reads fields from the first result. It copies each field into the device only
 * where the device's own field is empty, so values already set are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Models
{
    public static class ProductWebService
    {
        /// <summary>
        /// This method will get image from web service according to the printer productnumber
        /// </summary>
        /// <param name="printerDevice">printer which needs its image and product details.</param>
        internal static bool GetProductImageFileFromPIDS(ref PrinterDevice printerDevice)
        {
            // Returns true only when the first service result carries a product number. A null
            // device, a null or empty result, or any exception gives false.
            bool result = false;
            object serviceInstance = null;
            try
            {
                if (printerDevice != null)
                {
                    List<string> busyFor = null;
                    List<string> productNumberList = null;

                    string prodNum = printerDevice.ProductNumber;
                    if (prodNum != null)
                    {
                        // Drops everything from the first # on, e.g. X1#Y2 becomes X1. A null
                        // product number leaves the list null, and the service is called with that
                        // null list.
                        if (prodNum.Contains("#"))
                        {
                            prodNum = prodNum.Substring(0, prodNum.IndexOf("#"));
                        }
                        productNumberList = new List<string>();
                        productNumberList.Add(prodNum);
                    }

                    // Positional arguments to GetDevicesInfoFromPID: the caller name, then two
                    // null values, then the product number list.
                    var invokeParams = new object[] { "ObvoFen", busyFor, null, productNumberList };

                    //then call method GetDevicesInfoFromPID() from ProductWebService class of hp sdk assembly.
                    serviceInstance = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance");
                    object[] productIDServiceResults = CommonUtils.InvokeHPFrameworkServiceInterface<object[]>("GetDevicesInfoFromPID", invokeParams, serviceInstance);

                    // Only the first result is used. An empty array makes the index throw, which
                    // the catch turns into false.
                    if (productIDServiceResults != null && productIDServiceResults[0] != null)
                    {
                        var resProductNumber = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductNumber", null, productIDServiceResults[0]);
                        if (resProductNumber != null)
                        {
                            var resImageUri = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "LgImgUri", null, productIDServiceResults[0]);
                            var resProductLineCode = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductLineCode", null, productIDServiceResults[0]);
                            var resProductName = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.ProductIDServiceResult", "ProductName", null, productIDServiceResults[0]);

                            // Each field is filled only when empty, so a value already on the
                            // device wins over the service's. A null service value writes null
                            // into an empty field.
                            if (string.IsNullOrEmpty(printerDevice.ProductLineCode)) //could be from pair.dll
                            {
                                printerDevice.ProductLineCode = resProductLineCode != null ? resProductLineCode.ToString() : null;
                            }

                            if (string.IsNullOrEmpty(printerDevice.ImageUri)) //could be from pair.dll
                            {
                                printerDevice.ImageUri = resImageUri != null ? resImageUri.ToString() : null;
                            }

                            if (string.IsNullOrEmpty(printerDevice.ProductNumber)) //could be from pair.dll
                            {
                                printerDevice.ProductNumber = resProductNumber != null ? resProductNumber.ToString() : null;
                            }

                            if (string.IsNullOrEmpty(printerDevice.Name)) //could be from pair.dll
                            {
                                printerDevice.Name = resProductName != null ? resProductName.ToString() : null;
                            }

                            // Manufacturer is filled with a fixed literal, not with a value from
                            // the service.
                            if (string.IsNullOrEmpty(printerDevice.Manufacturer)) //could be from pair.dll
                            {
                                printerDevice.Manufacturer = "HP"; //all offline printer in this app is HP only
                            }

                            // True even when none of the device fields changed.
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetProductImageFileFromPIDS() => " + ex.Message);
            }
            return result;
        }
    }
}
