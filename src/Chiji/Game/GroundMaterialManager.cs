/// <summary>
/// The scene's ground materials (surface kinds under the actors' feet), loaded once per battle from the
/// cti_Ground_Material_Manager prefab and kept for the whole game.
/// </summary>
public class GroundMaterialManager : MonoSingleton<GroundMaterialManager>
{
}
