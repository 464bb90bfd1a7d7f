/// <summary>
/// Kinds of level-finish coin; Coin plays each name as an Animator state.
/// </summary>
public enum CoinType
{
    Normal,
    Assist,
    Premium,
    MasterNoAssist,
    GoldNormal,
    GoldOutline,
    GoldPlusOutline
}
