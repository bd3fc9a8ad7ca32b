/*
 * Stand-in for the digital-envelope driver (DigitalEnvelop.dll) that the invoicing plug-in imports
 * (DigitalEnvelopeInterop/DigitalEnvelopeApi.cs), written for this project: the calls a job
 * reaches. The certificate setting (InvDkTypeSetForm) releases the envelope with DigEnvClose after
 * making a key pair.
 *
 * State: whether the envelope is open. DigEnvInit opens it and returns 0; DigEnvClose closes an
 * open envelope and returns 0, and returns 1 when none is open (nothing to release).
 *
 * Build: gcc -shared -fPIC -O2 -o libDigitalEnvelop.so digitalenvelop.c
 */
static int opened;

int DigEnvInit(int enable, int debug, int checkCrl)
{
    opened = 1;
    return 0;
}

int DigEnvClose(void)
{
    if (!opened)
    {
        return 1;
    }
    opened = 0;
    return 0;
}
