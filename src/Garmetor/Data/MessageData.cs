namespace Garmetor.Data
{
    /// <summary>
    /// A message to the user, kept in DataStorage.MessageData. No message carries fields yet.
    /// </summary>
    public class MessageData : UnitData
    {
    }
}
