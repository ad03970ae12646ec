// 英雄站位：前排、中排、后排（由 formation_row 决定）
public enum HERO_LINEUP_TYPE
{
    FRONT,
    MIDDLE,
    BACK,
}
