namespace Headers
{
  using System;

  public partial class EntryStream
  {
    public override int Read(byte[] buffer, int offset, int count)
    {
      throw new NotImplementedException();
    }
  }
}
