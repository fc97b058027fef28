using Script.Util;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

public class AnnotationImages {
  /// <summary>
  /// Resolved from Application.dataPath once, when the class is first used.
  /// </summary>
  static readonly string ANNOTATION_IMAGE_PATH = Path.Combine(Application.dataPath, "StreamingAssets", "Images Annotations");

  public static Sprite[] APPLICATIONIMAGES { get; private set; }
  public static Sprite[] IMPORTEDIMAGES { get; private set; }

  public enum ImageFolder {
    Application,
    Personal,
    Project
  }

  static bool s_isLoading = false;

  ///<summary> Get all the image files from the annotation images folder of the StreamingAssets folder</summary>
  ///<returns> The list of the JPG and PNG files </returns> 
  public static System.Collections.Generic.List<FileInfo> GetAllApplicationImagesPath() {
    DirectoryInfo directoryInfo;
    FileInfo[] fileInfo;
    System.Collections.Generic.List<FileInfo> validFile;

    validFile = new System.Collections.Generic.List<FileInfo>();
    directoryInfo = new DirectoryInfo(ANNOTATION_IMAGE_PATH);
    fileInfo = directoryInfo.GetFiles();

    foreach (FileInfo fileInfoItem in fileInfo) {
      if (fileInfoItem.IsJPG() || fileInfoItem.IsPNG()) {
        validFile.Add(fileInfoItem);
      }
    }

    return validFile;
  }

  ///<summary> Get the annotation image sprite from the APPLICATIONIMAGES values </summary>
  ///<returns> A sprite if found </returns>
  public static Sprite Get(int index) {
    if (APPLICATIONIMAGES == null) {
      // While loading, callers get null and must ask again later; the load is started without
      // awaiting.
      if (!s_isLoading) {
        LoadAnnotationsApplicationImages();
      }
    }
    else {
      // Negative indexes are not checked and would throw.
      if (APPLICATIONIMAGES.Length > index) {
        return APPLICATIONIMAGES[index];
      }
    }
    return null;
  }

  public static Sprite GetByNameAndFolder(string name, ImageFolder folder) {
    switch (folder) {
      case ImageFolder.Application:
        if (APPLICATIONIMAGES == null) {
          // The first lookup during load returns null even if the name exists.
          if (!s_isLoading) LoadAnnotationsApplicationImages();
        }
        else {
          foreach (Sprite x in APPLICATIONIMAGES) {
            if (x && x.name.Equals(name))
              return x;
          }
        }
        // The Project folder has no case and always returns null.
        break;
      case ImageFolder.Personal:
        if (IMPORTEDIMAGES == null) {
          return null;
        }
        foreach (var x in IMPORTEDIMAGES) {
          if (x && x.name.Equals(name))
            return x;
        }
        Debug.Log("[AnnotationImage] Personal image " + name + " not found");
        break;
    }
    return null;
  }

  /// <summary>
  /// Importing the images of the application asynchronously.
  /// </summary>
  /// <returns>True : value changes when all async imports are finished.</returns>
  public static async Task<bool> LoadAnnotationsApplicationImages() {
    // Set and never cleared, so once any load starts, later null lists never trigger a reload.
    s_isLoading = true;
    APPLICATIONIMAGES = await VSImageReader.ImportImageAsSprites(GetAllApplicationImagesPath().ToArray());
    return true;
  }

  /// <summary>
  /// Importing the images imported by the user asynchronously.
  /// </summary>
  public static async void LoadAnnotationsImportedImages(FileInfo[] files, UnityAction actionOnLoad = null) {
    // Replaces earlier imports rather than adding to them; async void means errors are not
    // reported to the caller.
    IMPORTEDIMAGES = await VSImageReader.ImportImageAsSprites(files);

    actionOnLoad?.Invoke();
  }

  /// <summary>
  /// Importing a single image asynchronously and adding it to the images of the application.
  /// </summary>
  /// <returns>True : value changes when the async import is finished.</returns>
  public static async Task<bool> LoadSingleAnnotationImage(string filePath) {
    s_isLoading = true;
    Sprite[] newSprites = await VSImageReader.ImportImageAsSprites(new System.Collections.Generic.List<FileInfo>() { new FileInfo(filePath) }.ToArray());

    var oldSpritesAndNewSprites = new System.Collections.Generic.List<Sprite>();
    // New sprites are placed before existing ones, which shifts indexes used by Get.
    oldSpritesAndNewSprites.AddRange(newSprites);
    if (APPLICATIONIMAGES != null)
      oldSpritesAndNewSprites.AddRange(APPLICATIONIMAGES);

    APPLICATIONIMAGES = oldSpritesAndNewSprites.ToArray();
    return true;
  }

  public static void RefreshImages(System.Collections.Generic.List<Sprite> newImages) {
    if (newImages != null) {
      s_isLoading = true;
      // A null list leaves the current images unchanged.
      APPLICATIONIMAGES = newImages.ToArray();
    }
  }
}
