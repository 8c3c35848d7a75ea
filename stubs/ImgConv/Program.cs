// Stand-in for the image converter program: writes a BMP or PSD image as _temp_.png in the working directory.
using StbImageSharp;
using StbImageWriteSharp;
using System;
using System.IO;

// A failed conversion must not leave an older image for the viewer to load.
File.Delete("_temp_.png");
ImageResult image;
try
{
    // PDN and anything else the decoder does not know end up here.
    image = ImageResult.FromMemory(File.ReadAllBytes(args[0]), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
}
catch (Exception ex)
{
    Console.WriteLine("Cannot convert " + args[0] + ": " + ex.Message);
    return 1;
}
using (FileStream file = File.Create("_temp_.png"))
{
    new ImageWriter().WritePng(image.Data, image.Width, image.Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
}
return 0;
