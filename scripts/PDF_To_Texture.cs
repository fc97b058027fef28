/*
 * Reads a file from a fixed path and loads its bytes into a new Texture2D of the requested size
 * through LoadImage.
 */
using UnityEngine;
using System.IO;

public class PDF_To_Texture
{
    public static Texture2D PdfToTexture(int width, int height)
    {
        byte[] fileData;
        Texture2D texture = null;

        if (File.Exists("C:/Users/Admin/Documents/Visu/PDFViewer/Testing.pdf"))
        {
            fileData = File.ReadAllBytes("C:/Users/Admin/Documents/Visu/PDFViewer/Testing.pdf");
            Debug.Log(fileData.Length);
            texture = new Texture2D(width, height);
            texture.LoadImage(fileData); //..this will auto-resize the texture dimensions.
        }
        // Returns null when the file does not exist.
        return texture;
    }
}
