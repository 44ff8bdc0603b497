/*
 * The HikVision camera's settings dialog: every field of its CameraParams, with the pixel formats,
 * trigger sources and white balance modes the device offers. OK applies them to the device.
 */
namespace HikVisionCameraCaller
{
    class frmConfig : CameraParamsForm.ParamsForm
    {
        public frmConfig(HikVisionCam pcCamera)
            : base("海康相机设置 " + pcCamera.ID, pcCamera.Params, pcCamera.getFormatSupported(),
                   pcCamera.getTriggerSourceSupported(), pcCamera.getWhiteBalanceModeSupported(), pcCamera.updateCameraSetting)
        {
        }
    }
}
