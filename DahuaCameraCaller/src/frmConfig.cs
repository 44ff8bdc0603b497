/*
 * The Dahua camera's settings dialog: every field of its CameraParams, with the pixel formats,
 * trigger sources and white balance modes the device offers. OK applies them to the device.
 */
namespace DahuaCameraCaller
{
    class frmConfig : CameraParamsForm.ParamsForm
    {
        public frmConfig(DahuaCam pcCamera)
            : base("大华相机设置 " + pcCamera.ID, pcCamera.Params, pcCamera.getFormatSupported(),
                   pcCamera.getTriggerSourceSupported(), pcCamera.getWhiteBalanceModeSupported(), pcCamera.updateCameraSetting)
        {
        }
    }
}
