// Kind of round a Gun fires; AmmoTargetsManager finds its AmmoData by it.
public enum RoundType
{
    Bullet,     // gatling rounds
    Shell,      // cannon rounds
}
