/*
 * Declares the operations of an ESC data source: initialisation and teardown, node count, buffer
 * setup, reset, and reading EscData.
 */
using BelneVel.EscDiagnosis;

namespace BelneVel.EscDiagnosis
{
    public interface IEscInterface
    {
        EscData Read(bool logging);
        EscProxy.MfcRevisionType MfcRevision();
        int Init();
        int GetNodes();
        void DeInit();
        void InitBuffer();
        void EscReset();
        bool ResetExecuted { get; set; }
    }
}
