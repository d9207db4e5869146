namespace SCS900DxfUnmanaged {

/// <summary>The road engine's template editor (SWIG proxy): only its side enum is used, cast to int for P3EngVcAPI.TE_InsertNode.</summary>
public class TemplateEditor {
  /// <summary>
  /// The sides as the template editor's view shows them, looking back down the road: its right is the engine's side 0
  /// (the road's left, NativeRoadShape.eSideOfTemplate.left_side_of_template) and its left the engine's side 1.
  /// AddXSection writes the road's left into ROAD_SIDE_RIGHT, and mirrors that in the reversed grid modes, as
  /// KeyInProRoadBuilder turns curve directions there.
  /// </summary>
  public enum ROAD_SIDE {
    ROAD_SIDE_RIGHT,
    ROAD_SIDE_LEFT
  };
}

}
