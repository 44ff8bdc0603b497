/*
 * The Basler or Spinnaker camera's settings dialog: every field of its CameraParams, with the pixel formats,
 * trigger sources and white balance modes the device offers. OK applies them to the device.
 */
#if SPINNAKER
namespace SpinnakerCaller
#else
namespace BaslerCameraCaller
#endif
{
    class frmConfig : CameraParamsForm.ParamsForm
    {
        public frmConfig(SimCam pcCamera)
            : base(CameraCaller.Brand + "相机设置 " + pcCamera.ID, pcCamera.Params, pcCamera.getFormatSupported(),
                   pcCamera.getTriggerSourceSupported(), pcCamera.getWhiteBalanceModeSupported(), pcCamera.updateCameraSetting)
        {
        }
    }
}
