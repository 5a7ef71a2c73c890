using UnityEngine;


/// <summary>
/// Interface that allows you to implement the OnPhotonSerializeView.
/// </summary>
public interface IPunObservable
{
       
    /// <summary>
    /// Used to customize synchronization of variables in a script assigned to a networked PhotonView.
    /// </summary>
    /// <example>
    /// void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    /// {
    ///     if (stream.isWriting)
    ///     {
    ///         // We own this player: send the others our data
    ///         stream.SendNext(this.localLevel);
    ///         stream.SendNext(this.experience);
    ///         stream.SendNext(this.currentHealth);
    ///     }
    ///     else
    ///     {
    ///         // Network player, receive data
    ///         this.localLevel = (int) stream.ReceiveNext();
    ///         this.experience = (float) stream.ReceiveNext();
    ///         this.currentHealth = (float) stream.ReceiveNext();
    ///     }
    /// }
    /// </example>
    /// <param name="stream">Data stream that was created by PUN for this update. Check PhotonStream.isWriting/isReading.</param>
    /// <param name="info">Some basic information about the message</param>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
