/*
 * Exception whose only constructor takes its message from the localized GPS location-service alert
 * resource.
 */
using Alvevo.Arclight.Base.Core.Resources;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Exceptions
{
    public class DeviceLocationException : Exception
    {
        public DeviceLocationException() : base(AppResource.GpsLocationServiceAlertMessage)
        {
        }
    }
}
