  /*
   * Thrown by EntryReader.ReadHeader when the channel count is 0 or above 8.
   */
  namespace DirectSoundPlayback {

  using System; //Exception

  class InvalidFileException:System.Exception
  {
  }
  }
