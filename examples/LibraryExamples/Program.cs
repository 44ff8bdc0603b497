/*
 * One short example per library, chosen by the first argument (see README, "Library examples"):
 *   calibrate x1 y1 X1 Y1 x2 y2 X2 Y2 x3 y3 X3 Y3 px py   CalibrationArithmCaller: translation calibration, pixel -> physical
 *   barcode <8-bit gray image>                             BarCodeCaller: BarCodeArithm.scan
 *   objects <8-bit gray image> | rect <x_y_w_h>            CommonMethod: object centres, StringMethod rectangle
 *   laser3d <ID>                                           IndependentLaser3DCamCaller: its frmConfig on a LocalFile camera
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LibraryExamples
{
    /// <summary>
    /// Dispatches on the first argument, and each case also requires an exact argument count. No
    /// arguments, an unknown verb or a wrong count all fall to the usage text and exit code 2. A
    /// failed library call returns 1 and success returns 0.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "calibrate" when args.Length == 15:
                    // Parsing uses the invariant culture, so "1.5" reads the same on any locale. A
                    // value that is not a number throws FormatException rather than printing
                    // usage.
                    float[] af = args.Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    // af[0..11] hold three pairs of pixel (x, y) and physical (X, Y) points, in
                    // argument order. af[12] and af[13] hold the pixel to convert.
                    string strCalibration = CalibrationArithmCaller.CalibrationArithm.countCalibrationStringForTranslate(
                        new PointF(af[0], af[1]), new PointF(af[2], af[3]), new PointF(af[4], af[5]), new PointF(af[6], af[7]),
                        new PointF(af[8], af[9]), new PointF(af[10], af[11]));
                    Console.WriteLine("calibration: " + strCalibration);
                    PointF pcPhy = PointF.Empty;
                    // pcPhy is passed by ref, so it starts as Empty and stays Empty when the call
                    // fails.
                    if (!CalibrationArithmCaller.CalibrationArithm.countPhysicalPosForTranslationFixedCCD(strCalibration, new PointF(af[12], af[13]), ref pcPhy))
                    {
                        Console.WriteLine("failed: the calibration string does not parse");
                        return 1;
                    }
                    Console.WriteLine("pixel ({0}, {1}) -> physical ({2}, {3})", af[12], af[13], pcPhy.X, pcPhy.Y);
                    return 0;
                case "barcode" when args.Length == 2:
                    using (Bitmap pcImage = new Bitmap(args[1]))
                    {
                        // The decoded text comes back through the out argument. LastError is read
                        // only after a failure.
                        if (!BarCodeCaller.BarCodeArithm.scan(pcImage, true, false, "", out string strText))
                        {
                            Console.WriteLine("failed: " + BarCodeCaller.BarCodeArithm.LastError);
                            return 1;
                        }
                        Console.WriteLine("read: " + strText);
                    }
                    return 0;
                case "objects" when args.Length == 2:
                    using (Bitmap pcImage = new Bitmap(args[1]))
                    {
                        // The result is read as a flat list of alternating x and y values. The
                        // loop prints whole pairs only, so a list of 5 values prints 2 centres and
                        // "2 objects".
                        var lstCentres = CommonMethod.CalibrationArithm.getObjectsCenter(pcImage, 2, 128, 3, 100);
                        for (int i = 0; i + 1 < lstCentres.Count; i += 2)
                        {
                            Console.WriteLine("object centre ({0}, {1})", lstCentres[i], lstCentres[i + 1]);
                        }
                        Console.WriteLine("{0} objects", lstCentres.Count / 2);
                    }
                    return 0;
                case "rect" when args.Length == 2:
                    // An argument such as "10_20_30_40" is converted to a Rectangle and written
                    // back, which shows the round trip through both methods.
                    Rectangle rt = CommonMethod.StringMethod.StringToRect(args[1]);
                    Console.WriteLine("rectangle {0} -> \"{1}\"", rt, CommonMethod.StringMethod.RectToString(rt));
                    return 0;
                case "laser3d" when args.Length == 2:
                    // SettingBasePath is set before getInstanceByID, so the camera is created
                    // against this folder. The Cam3D folder must already exist, since
                    // File.WriteAllText does not create folders.
                    string strDir = Path.Combine(Application.StartupPath, "Cam3D");
                    IndependentLaser3DCamCaller.CameraCaller.SettingBasePath = strDir;
                    string strStation = Path.Combine(strDir, args[1] + "Cameras.txt");
                    if (!File.Exists(strStation))
                    {
                        // For the ID "A", this writes "<Cam>[LocalFile]A0</Cam>". A station file
                        // that already exists is left as it is.
                        File.WriteAllText(strStation, "<Cam>[LocalFile]" + args[1] + "0</Cam>");
                    }
                    IndependentLaser3DCamCaller.CameraCaller.getInstanceByID(args[1]).showConfigWindow();
                    // Runs after the modal dialog closes and reads, for example,
                    // "A-CameraSetting.txt". If that file is absent, File.ReadAllText throws.
                    Console.WriteLine("settings: " + File.ReadAllText(Path.Combine(strDir, args[1] + "-CameraSetting.txt")));
                    return 0;
                default:
                    Console.WriteLine("usage: calibrate x1 y1 X1 Y1 x2 y2 X2 Y2 x3 y3 X3 Y3 px py | barcode <gray image> | objects <gray image> | rect <x_y_w_h> | laser3d <ID>");
                    return 2;
            }
        }
    }
}
