/// <summary>
/// How rain drops move: Related to their target, in Pararrel lines, or Inependent of each other. The
/// member names are written into saved commands ("RainMoveOption" + name), so they stay spelled as they are.
/// </summary>
public enum RainMoveOption
{
    Related,
    Pararrel,
    Inependent
}
