/*
 * The Do3Think camera's settings dialog: every field of its CameraParams, with the pixel formats,
 * trigger sources and white balance modes the device offers. OK applies them to the device.
 */
namespace SysaLix.Do3ThinkCaller
{
    class frmConfig : CameraParamsForm.ParamsForm
    {
        public frmConfig(Do3ThinkCam pcCamera)
            : base("度申相机设置 " + pcCamera.ID, pcCamera.Params, pcCamera.getFormatSupported(),
                   pcCamera.getTriggerSourceSupported(), pcCamera.getWhiteBalanceModeSupported(), pcCamera.updateCameraSetting)
        {
        }
    }
}
