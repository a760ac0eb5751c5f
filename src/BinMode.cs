/// <summary>
/// The sprite sets of a stock storage's lights renderer; StockStorageRenderable shows the BIN set,
/// the first one, whose frames are the stock counts 0 to 5.
/// </summary>
public enum BinMode
{
    BIN = 0
}
