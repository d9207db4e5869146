namespace SCS900DxfUnmanaged {

/// <summary>The road engine's template editor (SWIG proxy): only its side enum is used, cast to int for P3EngVcAPI.TE_InsertNode.</summary>
public class TemplateEditor {
  /// <summary>The sides of a template, as the engine numbers them (same as NativeRoadShape.eSideOfTemplate).</summary>
  public enum ROAD_SIDE {
    ROAD_SIDE_LEFT,
    ROAD_SIDE_RIGHT
  };
}

}
