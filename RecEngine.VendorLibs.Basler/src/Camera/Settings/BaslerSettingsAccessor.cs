/*
 * Reads and writes Basler camera settings through the Pylon parameter map, and returns results as
 * the engine's property objects and PropertySetResult codes. Each getter and setter hands a lambda
 * to BaslerCamera.OpenCameraIfNeededToPerform, which gives back a success flag and the lambda's
 * result. If the flag is false, the accessor returns a Failed result no matter what the lambda
 * produced. Inside each lambda, several Pylon parameter names are tried in a fixed order, because
 * different camera models expose the same setting under different names. The first readable or
 * writable name wins, and NotSupported or Failed is returned when none applies.
 */
using System.Collections.Generic;
using Basler.Pylon;
using RecEngine.Engine.Abstractions.Camera.Settings;
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;


namespace RecEngine.VendorLibs.Basler.Camera.Settings
{

    public class BaslerSettingsAccessor : ICameraSettingsAccessor
    {
        /// <summary>
        /// The only camera every method works on; it is assigned once by the public constructor and
        /// shared by all calls.
        /// </summary>
        private global::Basler.Pylon.Camera _camera;

        /// <summary>
        /// Kept private so that no instance can exist without a camera to query.
        /// </summary>
        private BaslerSettingsAccessor() { }

        /// <summary>
        /// The camera is stored as given, with no null check, so a null camera fails only later,
        /// inside the helper or the parameter lookups.
        /// </summary>
        public BaslerSettingsAccessor(global::Basler.Pylon.Camera camera)
        {
            _camera = camera;
        }

        /// <summary>
        /// Returns minimum, current and maximum frame rate, or a property marked NotSupported or
        /// Failed, so callers can tell an absent feature from a failed camera access.
        /// </summary>
        public FpsProperty GetFps()
        {
            // The lambda's return value comes back through the fps out parameter, which is used
            // only when the helper's success flag is true.
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                // AcquisitionFrameRate is tried before AcquisitionFrameRateAbs, so a camera that
                // exposes both is reported through the first name.
                if (_camera.Parameters[PLCamera.AcquisitionFrameRate].IsReadable)
                {
                    var minFps = _camera.Parameters[PLCamera.AcquisitionFrameRate].GetMinimum();
                    var value = _camera.Parameters[PLCamera.AcquisitionFrameRate].GetValue();
                    var maxFps = _camera.Parameters[PLCamera.AcquisitionFrameRate].GetMaximum();

                    return new FpsProperty(minFps, value, maxFps);
                }
                else if (_camera.Parameters[PLCamera.AcquisitionFrameRateAbs].IsReadable)
                {
                    var minFps = _camera.Parameters[PLCamera.AcquisitionFrameRateAbs].GetMinimum();
                    var value = _camera.Parameters[PLCamera.AcquisitionFrameRateAbs].GetValue();
                    var maxFps = _camera.Parameters[PLCamera.AcquisitionFrameRateAbs].GetMaximum();

                    return new FpsProperty(minFps, value, maxFps);
                }
                // Reached only when neither frame-rate parameter is readable; it signals a missing
                // feature, not a failed access.
                return new FpsProperty(PropertyGetResult.NotSupported);
            }
            , out bool IsSuccessful
            , out FpsProperty fps);



            
            // A false flag overrides whatever the lambda returned, so callers see Failed even if
            // the lambda never ran.
            if(IsSuccessful == false)
            {
                return new FpsProperty(PropertyGetResult.Failed);
            }
            return fps;
        }


        /// <summary>
        /// Only fps.Value is written; the minimum and maximum carried by the property are ignored
        /// here.
        /// </summary>
        public PropertySetResult SetFps(FpsProperty fps)
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                // The frame-rate limit must be switched on before a rate is written. If the enable
                // flag is not writable or rejects true, the method returns Failed without trying
                // either rate parameter.
                if (!_camera.Parameters[PLCamera.AcquisitionFrameRateEnable].IsWritable ||
                    !_camera.Parameters[PLCamera.AcquisitionFrameRateEnable].TrySetValue(true))
                {
                    return PropertySetResult.Failed;
                }

                // If this parameter is writable but TrySetValue rejects the value, for example
                // because it is out of range, control falls through and tries the Abs name.
                if (_camera.Parameters[PLCamera.AcquisitionFrameRate].IsWritable &&
                    _camera.Parameters[PLCamera.AcquisitionFrameRate].TrySetValue(fps.Value))
                {
                    return PropertySetResult.Success;
                }

                // This is the second candidate name for the rate; its outcome decides the result
                // when the first name is absent or refused the value.
                if (_camera.Parameters[PLCamera.AcquisitionFrameRateAbs].IsWritable &&
                    _camera.Parameters[PLCamera.AcquisitionFrameRateAbs].TrySetValue(fps.Value))
                {
                    return PropertySetResult.Success;
                }

                return PropertySetResult.Failed;
            }
            , out bool IsSuccessful
            , out PropertySetResult resultCode);


            // As in the getters, a helper failure is reported as Failed whatever the lambda's
            // result was.
            if(IsSuccessful == false)
            {
                return PropertySetResult.Failed;
            }
            return resultCode;
        }

        /// <summary>
        /// Tries Gain, then GainRaw, then GainAbs, and reports the range and value of the first
        /// readable one in that parameter's own units.
        /// </summary>
        public GainProperty GetGain()
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.Gain].IsReadable)
                {
                    return new GainProperty(
                        _camera.Parameters[PLCamera.Gain].GetMinimum(),
                        _camera.Parameters[PLCamera.Gain].GetValue(),
                        _camera.Parameters[PLCamera.Gain].GetMaximum());
                }
                else if (_camera.Parameters[PLCamera.GainRaw].IsReadable)
                {
                    return new GainProperty(
                        _camera.Parameters[PLCamera.GainRaw].GetMinimum(),
                        _camera.Parameters[PLCamera.GainRaw].GetValue(),
                        _camera.Parameters[PLCamera.GainRaw].GetMaximum());
                }
                else if (_camera.Parameters[PLCamera.GainAbs].IsReadable)
                {
                    return new GainProperty(
                        _camera.Parameters[PLCamera.GainAbs].GetMinimum(),
                        _camera.Parameters[PLCamera.GainAbs].GetValue(),
                        _camera.Parameters[PLCamera.GainAbs].GetMaximum());
                }
                // None of the three gain names is readable on this camera.
                return new GainProperty( PropertyGetResult.NotSupported);
            }
            , out bool IsSuccessful
            , out GainProperty gain);

            if(IsSuccessful == false)
            {
                return new GainProperty(PropertyGetResult.Failed);
            }
            return gain;
        }

        /// <summary>
        /// Uses an else-if chain, so a writable parameter that refuses the value hands the attempt
        /// on to the next name instead of ending with Failed.
        /// </summary>
        public PropertySetResult SetGain(GainProperty gain)
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.Gain].IsWritable &&
                    _camera.Parameters[PLCamera.Gain].TrySetValue(gain.Value))
                {
                    return PropertySetResult.Success;
                }
                else if (_camera.Parameters[PLCamera.GainRaw].IsWritable &&
                    _camera.Parameters[PLCamera.GainRaw].TrySetValue((long)gain.Value))
                {
                    return PropertySetResult.Success;
                }
                else if (_camera.Parameters[PLCamera.GainAbs].IsWritable &&
                    _camera.Parameters[PLCamera.GainAbs].TrySetValue(gain.Value))
                {
                    return PropertySetResult.Success;
                }
                return PropertySetResult.Failed;
            }
            , out bool IsSuccessful
            , out PropertySetResult resultCode);

            if(IsSuccessful == false)
            {
                return PropertySetResult.Failed;
            }
            return resultCode;
        }

        /// <summary>
        /// Same pattern as the frame-rate getter: ExposureTime is preferred, and ExposureTimeAbs is
        /// the fallback.
        /// </summary>
        public ExposureTimeProperty GetExposureTime()
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {


                if (_camera.Parameters[PLCamera.ExposureTime].IsReadable)
                {
                    return (new ExposureTimeProperty(
                        _camera.Parameters[PLCamera.ExposureTime].GetMinimum(),
                        _camera.Parameters[PLCamera.ExposureTime].GetValue(),
                        _camera.Parameters[PLCamera.ExposureTime].GetMaximum()));
                }
                else if (_camera.Parameters[PLCamera.ExposureTimeAbs].IsReadable)
                {
                    return (new ExposureTimeProperty(
                        _camera.Parameters[PLCamera.ExposureTimeAbs].GetMinimum(),
                        _camera.Parameters[PLCamera.ExposureTimeAbs].GetValue(),
                        _camera.Parameters[PLCamera.ExposureTimeAbs].GetMaximum()));
                }
                return (new ExposureTimeProperty(PropertyGetResult.NotSupported));
            }
            , out bool IsSuccessful
            , out ExposureTimeProperty exposureTime);

            if(IsSuccessful == false)
            {
                return new ExposureTimeProperty(PropertyGetResult.Failed);
            }
            return exposureTime;


        }

        /// <summary>
        /// Writes exposureTime.Value to the first exposure parameter that is writable and accepts
        /// it; otherwise returns Failed.
        /// </summary>
        public PropertySetResult SetExposureTime(ExposureTimeProperty exposureTime)
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.ExposureTime].IsWritable &&
                    _camera.Parameters[PLCamera.ExposureTime].TrySetValue(exposureTime.Value))
                {
                    return PropertySetResult.Success;
                }
                else if (_camera.Parameters[PLCamera.ExposureTimeAbs].IsWritable &&
                    _camera.Parameters[PLCamera.ExposureTimeAbs].TrySetValue(exposureTime.Value))
                {
                    return PropertySetResult.Success;
                }
                return PropertySetResult.Failed;
            }
            , out bool IsSuccessful
            , out PropertySetResult resultCode);


            if(IsSuccessful == false)
            {
                return PropertySetResult.Failed;
            }
            return resultCode;
        }

        /// <summary>
        /// Returns the current light-source entry together with the full list of entries, taken
        /// from the first readable of three candidate parameters.
        /// </summary>
        public LightSourcePresetProperty GetLightSourcePreset()
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {


                if (_camera.Parameters[PLCamera.LightSourcePreset].IsReadable)
                {
                    // GetAllValues lists every entry of the enumeration without filtering. Unlike
                    // the pixel-type getter, some listed entries may not be settable on this
                    // camera.
                    return (new LightSourcePresetProperty(
                        _camera.Parameters[PLCamera.LightSourcePreset].GetValue(),
                        _camera.Parameters[PLCamera.LightSourcePreset].GetAllValues()));
                }
                else if (_camera.Parameters[PLCamera.LightSourceSelector].IsReadable)
                {
                    return (new LightSourcePresetProperty(
                        _camera.Parameters[PLCamera.LightSourceSelector].GetValue(),
                        _camera.Parameters[PLCamera.LightSourceSelector].GetAllValues()));
                }
                else if (_camera.Parameters[PLCamera.BslLightSourcePreset].IsReadable)
                {
                    return (new LightSourcePresetProperty(
                        _camera.Parameters[PLCamera.BslLightSourcePreset].GetValue(),
                        _camera.Parameters[PLCamera.BslLightSourcePreset].GetAllValues()));
                }
                return (new LightSourcePresetProperty(PropertyGetResult.NotSupported));
            }
            , out bool IsSuccessful
            , out LightSourcePresetProperty lightSourcePreset);

            if(IsSuccessful == false )
            {
                return new LightSourcePresetProperty(PropertyGetResult.Failed);
            }
            return lightSourcePreset;


        }

        /// <summary>
        /// preset.Value is passed as the entry to select; each candidate parameter accepts it only
        /// if it names a valid entry there.
        /// </summary>
        public PropertySetResult SetLightSourcePreset(LightSourcePresetProperty preset)
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.LightSourcePreset].IsWritable &&
                    _camera.Parameters[PLCamera.LightSourcePreset].TrySetValue(preset.Value))
                {
                    return PropertySetResult.Success;
                }
                else if (_camera.Parameters[PLCamera.LightSourceSelector].IsWritable &&
                    _camera.Parameters[PLCamera.LightSourceSelector].TrySetValue(preset.Value))
                {
                    return PropertySetResult.Success;
                }
                else if (_camera.Parameters[PLCamera.BslLightSourcePreset].IsWritable &&
                    _camera.Parameters[PLCamera.BslLightSourcePreset].TrySetValue(preset.Value))
                {
                    return PropertySetResult.Success;
                }
                return PropertySetResult.Failed;
            }
            , out bool IsSuccessful
            , out PropertySetResult resultCode);


            if(IsSuccessful == false)
            {
                return PropertySetResult.Failed;
            }
            return resultCode;
        }

        /// <summary>
        /// Width has a single parameter name, so there is no fallback chain; an unreadable Width
        /// yields NotSupported.
        /// </summary>
        public FrameWidthProperty GetFrameWidth()
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.Width].IsReadable)
                {
                    return new FrameWidthProperty(
                        _camera.Parameters[PLCamera.Width].GetMinimum(),
                        _camera.Parameters[PLCamera.Width].GetValue(),
                        _camera.Parameters[PLCamera.Width].GetMaximum());
                }
                return new FrameWidthProperty(PropertyGetResult.NotSupported);
            }
            , out bool IsSuccessful
            , out FrameWidthProperty frameWidth);

            if(IsSuccessful == false)
            {
                return new FrameWidthProperty(PropertyGetResult.Failed);
            }
            return frameWidth;
        }

        /// <summary>
        /// Mirrors GetFrameWidth for the Height parameter.
        /// </summary>
        public FrameHeightProperty GetFrameHeight()
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.Height].IsReadable)
                {
                    return new FrameHeightProperty(
                        _camera.Parameters[PLCamera.Height].GetMinimum(),
                        _camera.Parameters[PLCamera.Height].GetValue(),
                        _camera.Parameters[PLCamera.Height].GetMaximum());
                }
                return new FrameHeightProperty(PropertyGetResult.NotSupported);
            }
            , out bool IsSuccessful
            , out FrameHeightProperty frameHeight);
            
            if(IsSuccessful==false)
            {
                return new FrameHeightProperty(PropertyGetResult.Failed);
            }
            return frameHeight; 
        }


        /// <summary>
        /// Reports the device user ID together with its maximum length.
        /// </summary>
        public DeviceUserIdProperty GetDeviceUserId()
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.DeviceUserID].IsReadable)
                {
                    // GetValueOrDefault supplies an empty string if no value can be read. The
                    // other text and numeric slots are filled with empty strings and zero rather
                    // than with camera data.
                    return new DeviceUserIdProperty(
                        PropertyGetResult.Success,
                        string.Empty,
                        _camera.Parameters[PLCamera.DeviceUserID].GetValueOrDefault(string.Empty),
                        string.Empty,
                        0,
                        _camera.Parameters[PLCamera.DeviceUserID].GetMaxLength());
                }
                return new DeviceUserIdProperty(PropertyGetResult.NotSupported);
            }
            , out bool IsSuccessful
            , out DeviceUserIdProperty deviceUserId);

            if(IsSuccessful == false)
            {
                return new DeviceUserIdProperty(PropertyGetResult.Failed);
            }
            return deviceUserId;
        }

        /// <summary>
        /// Builds the current pixel format plus only those formats the camera will accept right
        /// now.
        /// </summary>
        public PixelTypeProperty GetPixelType()
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                var pixelFormatParameter = _camera.Parameters[PLCamera.PixelFormat];
                // Any parameter returned here is used directly, with no IsReadable check, unlike
                // the other getters.
                if (pixelFormatParameter == null)
                {
                    return new PixelTypeProperty(PropertyGetResult.NotSupported);
                }

                // Starts from all enumeration entries, then keeps only the ones that pass
                // CanSetValue.
                var pixelFormats = pixelFormatParameter.GetAllValues();

                List<string> supportedPixelFormats = new List<string>();

                foreach (var pixelFormat in pixelFormats)
                {
                    // CanSetValue removes entries the camera lists but would currently refuse, so
                    // the returned list is a subset of the enumeration and may be empty.
                    if (pixelFormatParameter.CanSetValue(pixelFormat))
                    {
                        supportedPixelFormats.Add(pixelFormat);
                    }
                }


                // The current value is read after filtering. It is returned even if it is not
                // itself in the filtered list.
                return new PixelTypeProperty(pixelFormatParameter.GetValue(), supportedPixelFormats);
            }
            , out bool IsSuccessful
            , out PixelTypeProperty pixelType);


            if(IsSuccessful == false)
            {
                return new PixelTypeProperty(PropertyGetResult.Failed);
            }
            return pixelType;

        }

        /// <summary>
        /// Writes pixelType.Value as a PixelFormat entry. A name the camera does not list or cannot
        /// currently accept gives Failed.
        /// </summary>
        public PropertySetResult SetPixelType(PixelTypeProperty pixelType)
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.PixelFormat].IsWritable &&
                    _camera.Parameters[PLCamera.PixelFormat].TrySetValue(pixelType.Value))
                {
                    return PropertySetResult.Success;
                }
                return PropertySetResult.Failed;
            }
            , out bool IsSuccessful
            , out PropertySetResult resultCode);

            if(IsSuccessful == false)
            {
                return PropertySetResult.Failed;
            }
            return resultCode;
        }

        public PropertySetResult LoadUserProfile()
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (!_camera.Parameters[PLCamera.UserSetDefaultSelector].IsWritable ||
                    !_camera.Parameters[PLCamera.UserSetDefaultSelector].TrySetValue(""))
                {
                    return PropertySetResult.Failed;
                }
                return PropertySetResult.Failed;
            }
            , out bool IsSuccessful
            , out PropertySetResult resultCode);
            

            if(IsSuccessful==false)
            {
                return PropertySetResult.Failed;
            }
            return resultCode;
        }

        /// <summary>
        /// Stores the current settings as UserSet1 and tries to make that set the startup default.
        /// The steps run in order, and the first step that fails ends the method with Failed.
        /// </summary>
        public PropertySetResult SaveUserProfile()
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {

                // UserSetSave writes to whichever set this selector names, so the selector must be
                // set before the save command runs.
                if (!_camera.Parameters[PLCamera.UserSetSelector].TrySetValue(
                    PLCamera.UserSetSelector.UserSet1))
                {
                    return PropertySetResult.Failed;
                }

                // The first save stores the live settings into UserSet1.
                if (!_camera.Parameters[PLCamera.UserSetSave].TryExecute())
                {
                    return PropertySetResult.Failed;
                }

                // Marks UserSet1 as the startup set. Two parameter names are tried because cameras
                // expose one or the other, and Failed is returned only when both writes fail.
                if (!_camera.Parameters[PLCamera.UserSetDefaultSelector].TrySetValue(
                    PLCamera.UserSetSelector.UserSet1) &&
                    !_camera.Parameters[PLCamera.UserSetDefault].TrySetValue(PLCamera.UserSetDefault.UserSet1))
                {
                    return PropertySetResult.Failed;
                }

                // The save command runs a second time, and the overall result depends only on
                // whether this second save succeeds.
                if (_camera.Parameters[PLCamera.UserSetSave].TryExecute())
                {
                    return PropertySetResult.Success;
                }
                return PropertySetResult.Failed;
            }
            , out bool IsSuccessful
            , out PropertySetResult resultCode);

            if(IsSuccessful ==false)
            {
                return PropertySetResult.Failed;
            }
            return resultCode;

        }

        /// <summary>
        /// Writes frameWidth.Value to Width when that parameter is writable. Any refusal gives
        /// Failed, with no other parameter tried.
        /// </summary>
        public PropertySetResult SetFrameWidth(FrameWidthProperty frameWidth)
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.Width].IsWritable &&
                    _camera.Parameters[PLCamera.Width].TrySetValue(frameWidth.Value))
                {
                    return PropertySetResult.Success;
                }
                return PropertySetResult.Failed;
            }
            , out bool IsSuccessful
            , out PropertySetResult resultCode);
            
            if(IsSuccessful ==false)
            {
                return PropertySetResult.Failed;
            }
            return resultCode;
        }

        /// <summary>
        /// Same as SetFrameWidth, applied to the Height parameter.
        /// </summary>
        public PropertySetResult SetFrameHeight(FrameHeightProperty frameHeight)
        {
            BaslerCamera.OpenCameraIfNeededToPerform(_camera, () =>
            {
                if (_camera.Parameters[PLCamera.Height].IsWritable &&
                    _camera.Parameters[PLCamera.Height].TrySetValue(frameHeight.Value))
                {
                    return PropertySetResult.Success;
                }
                return PropertySetResult.Failed;
            }
            , out bool IsSuccessful
            , out PropertySetResult resultCode);

            if(IsSuccessful ==false)
            {
                return PropertySetResult.Failed;
            }
            return resultCode;
        }
    }
}
