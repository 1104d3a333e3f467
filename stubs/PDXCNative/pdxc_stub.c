/*
 * Stand-in for the PDXC piezo controller and its native library PDXC_COMMAND_LIB_win32.dll, built
 * as libPDXC_COMMAND_LIB_win32.so (build.sh) and reached under Mono through the dllmap in
 * Thorlabs.PDXC.Plugin.dll.config. It exports, cdecl, those of PDXCCommandProvider's imports that
 * the plugin calls, and keeps the state of a few listed controllers in memory, so reads return
 * what writes set.
 *
 * Handles are the listed controllers' numbers. Index (secondary) 0 is the opened controller; index
 * n > 0 is the controller whose chain role is Secondary n, reached through a controller whose role
 * is Main. Returns: 0 or more is success, -1 a closed handle or a missing index, a positive value
 * the DeviceErrorMessage code of a refused command (also kept for Get_ErrorMessage).
 * Byte and text replies are NUL-terminated and at most REPLY bytes long.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define REPLY 256
enum { NOTDEFINED = 1, OUTOFRANGE = 2, STAGENEEDHOME = 5, WORKINWRONGMODE = 6 };

typedef struct {
    const char *sn, *info, *sn2, *fv;
    int stage;                  /* StageType: 0 PDX1, 1 SMC, 2 PD2 */
    int open, chain;            /* chain: 0 stand-alone, 1 main, n + 1 secondary n; status 1 << chain */
    int calibrated, homing, loop, disabled, err, speed, amd, init;
    int freq[3], jog[3], fwd, back;
    double pos, target, kp, ki, kd, ain[2], aout[2], lim[2], t;
    char etm[64], trig[3][64]; /* current trigger mode; analog, fixed-step, fixed-position settings */
} unit;

/* The device list: serial, USB info (fields 2, 3, 4: product, manufacturer, port), stage serial
   and name, firmware and hardware version, stage type. */
static unit units[] = {
    { "112000001", "USB\\VID_1313&PID_80C0&PDXC&Thorlabs&COM3", "11400001PDX1*", "1.0.3,2.0", 0 },
    { "112000002", "USB\\VID_1313&PID_80C0&PDXC&Thorlabs&COM4", "11400002PD2*", "1.0.3,2.0", 2 },
    { "112000003", "USB\\VID_1313&PID_80C0&PDXC&Thorlabs&COM5", "11400003SMC*", "1.0.3,2.0", 1 },
    { "112000004", "USB\\VID_1313&PID_80C0&PDXC&Thorlabs&COM6", "11400004PDX1*", "1.0.3,2.0", 0 },
};
#define COUNT (int)(sizeof units / sizeof units[0])

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* Power-on settings; Set_AllStore with value 0 restores them. */
static void defaults(unit *u)
{
    u->loop = u->disabled = u->amd = u->init = 0;
    u->speed = 10;
    u->kp = 1, u->ki = u->kd = 0;
    u->ain[0] = u->aout[0] = 1, u->ain[1] = u->aout[1] = 0;
    u->lim[0] = -10, u->lim[1] = 10;
    for (int c = 0; c < 3; c++)
        u->freq[c] = 100, u->jog[c] = 100;
    u->fwd = u->back = 100;
    strcpy(u->etm, "ML");
    strcpy(u->trig[0], "AR"), strcpy(u->trig[1], "FR[0.1]"), strcpy(u->trig[2], "PR[0],PR[0]");
}

static void init(void)
{
    static int done;
    for (int i = 0; !done && i < COUNT; i++)
        defaults(&units[i]), units[i].t = now();
    done = 1;
}

/* Moves the stage toward its target at the set speed (units per second) since the last look.
   Only a homing or a calibrated stage in closed loop moves; homing ends at 0. */
static void step(unit *u)
{
    double t = now(), d = u->target - u->pos, max = (u->speed > 0 ? u->speed : 1) * (t - u->t);
    u->t = t;
    if (!u->homing && (u->loop || !u->calibrated))
        return;
    u->pos = fabs(d) <= max ? u->target : u->pos + (d > 0 ? max : -max);
    if (u->homing && u->pos == u->target)
        u->homing = 0, u->calibrated = 1;
}

static unit *find(int hdl, int secondary)
{
    unit *u = NULL;
    if (hdl < 0 || hdl >= COUNT || !units[hdl].open)
        return NULL;
    if (secondary == 0)
        u = &units[hdl];
    else if (units[hdl].chain == 1)
        for (int i = 0; i < COUNT; i++)
            if (units[i].chain == secondary + 1)
                u = &units[i];
    if (u)
        step(u);
    return u;
}

static int refuse(unit *u, int code)
{
    return u->err = code;
}

static int move(unit *u, double target)
{
    if (u->loop || u->disabled)
        return refuse(u, WORKINWRONGMODE);
    if (!u->calibrated)
        return refuse(u, STAGENEEDHOME);
    if (target < u->lim[0] || target > u->lim[1])
        return refuse(u, OUTOFRANGE);
    u->target = target;
    return u->err = 0;
}

/* A step of d: in open loop the stage moves by it at once (no homing or limit rule). */
static int stepBy(unit *u, double d)
{
    if (u->loop)
        return u->pos += d, u->target = u->pos, u->err = 0;
    return move(u, u->target + d);
}

#define UNIT unit *u = find(hdl, secondary); if (!u) return -1
#define GETTER(name, type, expr) \
    int name(int hdl, int secondary, type *value) { UNIT; *value = (expr); return 0; }
#define SETTER(name, type, field) \
    int name(int hdl, int secondary, type value) { UNIT; u->field = value; return 0; }
#define TEXT(name, ...) \
    int name(int hdl, int secondary, char *value) { UNIT; snprintf(value, REPLY, __VA_ARGS__); return 0; }

int List(char *b, int size)
{
    int n = 0;
    init();
    b[0] = 0;
    for (int i = 0; i < COUNT && n < size; i++)
        n += snprintf(b + n, size - n, "%s%s,%s", i ? "," : "", units[i].sn, units[i].info);
    return COUNT;
}

int Open(const char *sn, int nBaud, int timeout)
{
    init();
    for (int i = 0; i < COUNT; i++)
        if (!strcmp(units[i].sn, sn) && !units[i].open)
            return units[i].open = 1, i;
    return -1;
}

int Close(int hdl)
{
    if (!find(hdl, 0))
        return -1;
    units[hdl].open = 0;
    return 0;
}

GETTER(Get_KpOfPidParameters, double, u->kp)
GETTER(Get_KiOfPidparameters, double, u->ki)
GETTER(Get_KdOfPidparameters, double, u->kd)
GETTER(Get_OpenLoopFrequency3, int, u->freq[2])
GETTER(Get_ForwardAmplitude, int, u->fwd)
GETTER(Get_BackwardAmplitude, int, u->back)
GETTER(Get_OpenLoopJogSize3, int, u->jog[2])
GETTER(Get_ErrorMessage, int, u->err)
GETTER(Get_CurrentPosition, double, u->pos)
GETTER(Get_TargetTriggerPosition, double, u->target)
GETTER(Get_Disabled, int, u->disabled)
GETTER(Get_SpeedStageType, int, u->stage)
GETTER(Get_AnalogInputGain, double, u->ain[0])
GETTER(Get_AnalogInputOffSet, double, u->ain[1])
GETTER(Get_AnalogOutGain, double, u->aout[0])
GETTER(Get_AnalogOutOffSet, double, u->aout[1])
GETTER(Get_JoystickStatus, int, 0)
GETTER(Get_InitPosition, int, u->init)

/* error, ch1 frequency, ch1 jog size, ch2 frequency, ch2 jog size, position, speed, loop (1 open),
   calibrated, kp, ki, kd, abnormal move detect, ch3 frequency, ch3 jog size */
TEXT(Get_CurrentStatus, "%d,%d,%d,%d,%d,%g,%d,%d,%d,%g,%g,%g,%d,%d,%d", u->err, u->freq[0], u->jog[0],
     u->freq[1], u->jog[1], u->pos, u->speed, u->loop, u->calibrated, u->kp, u->ki, u->kd, u->amd,
     u->freq[2], u->jog[2])
TEXT(Get_SN, "%s", u->sn)
TEXT(Get_SN2, "%s", u->sn2)
TEXT(Get_FV, "%s", u->fv)
TEXT(Get_CalibrationIsCompleted, "%d", u->calibrated)
TEXT(Get_DaisyChainStatus, "%d", 1 << u->chain)
TEXT(Get_AllParametersInExternalTrigger, "%s,%s,%s", u->trig[0], u->trig[1], u->trig[2])
TEXT(Get_CurrentStatusInExternalTrigger, "%s", u->etm)
TEXT(Get_PositionLimit, "LM:1[%g,%g]", u->lim[0], u->lim[1])

/* No joystick is attached to the stand-in's controllers: no knobs, an empty knob map. */
TEXT(Get_JoystickConfig, "[]")

SETTER(Set_TargetSpeed, int, speed)
SETTER(Set_OpenLoopFrequency, int, freq[0])
SETTER(Set_OpenLoopFrequency2, int, freq[1])
SETTER(Set_OpenLoopFrequency3, int, freq[2])
SETTER(Set_OpenLoopJogSize, int, jog[0])
SETTER(Set_OpenLoopJogSize2, int, jog[1])
SETTER(Set_OpenLoopJogSize3, int, jog[2])
SETTER(Set_ForwardAmplitude, int, fwd)
SETTER(Set_BackwardAmplitude, int, back)
SETTER(Set_AbnormalMoveDetect, int, amd)
SETTER(Set_Loop, int, loop)
SETTER(Set_KpOfPidParameters, double, kp)
SETTER(Set_KiOfPidParameters, double, ki)
SETTER(Set_KdOfPidParameters, double, kd)
SETTER(Set_AnalogInputGain, double, ain[0])
SETTER(Set_AnalogInputOffSet, double, ain[1])
SETTER(Set_AnalogOutGain, double, aout[0])
SETTER(Set_AnalogOutOffSet, double, aout[1])
SETTER(Set_Disabled, int, disabled)
SETTER(Set_InitPosition, int, init)

int Set_DaisyChain(int hdl, int value)
{
    unit *u = find(hdl, 0);
    if (!u)
        return -1;
    if (value < 0 || value > 12)
        return refuse(u, OUTOFRANGE);
    u->chain = value;
    return 0;
}

int Set_TargetPosition(int hdl, int secondary, double value)
{
    UNIT;
    return move(u, value);
}

int Set_StepPulseAndResponse(int hdl, int secondary, double value)
{
    UNIT;
    return stepBy(u, value);
}

/* value 1 starts homing: the stage runs to 0 and is calibrated when it gets there. */
int Set_PositionCalibration(int hdl, int secondary, int value)
{
    UNIT;
    if (value)
        u->homing = 1, u->calibrated = 0, u->target = 0, u->err = 0;
    return 0;
}

/* Open-loop steps: channel 0 moves the stage by value steps; other channels have no read-back. */
static int jog(int hdl, int secondary, int value, int channel)
{
    UNIT;
    if (!u->loop && u->stage == 0)
        return refuse(u, WORKINWRONGMODE);
    if (channel == 0)
        u->pos += value, u->target = u->pos;
    return 0;
}

int Set_OpenLoopMoveForward(int hdl, int secondary, int value, int value2) { return jog(hdl, secondary, value, value2); }
int Set_OpenLoopMoveBack(int hdl, int secondary, int value, int value2) { return jog(hdl, secondary, -value, value2); }

int Set_AllCustomerData(int hdl, int secondary, int value)
{
    UNIT;
    return 0;
}

/* indexs lists chain indexes, e.g. "0,1,3"; a store with value 0 restores the power-on settings. */
static int each(int hdl, const char *indexs, int store, int value)
{
    int result = 0;
    for (const char *p = indexs; p && *p; p = strchr(p, ','), p = p ? p + 1 : p) {
        unit *u = find(hdl, atoi(p));
        if (!u)
            result = -1;
        else if (!store) /* homing finishes before the call returns */
            u->pos = u->target = 0, u->calibrated = 1, u->homing = 0, u->err = 0;
        else if (!value)
            defaults(u);
    }
    return result;
}

int Set_AllHome(int hdl, const char *indexs) { return each(hdl, indexs, 0, 1); }
int Set_AllStore(int hdl, const char *indexs, int value) { return each(hdl, indexs, 1, value); }

/* "ML" leaves trigger mode; "AR"/"AF", "FR[step]"/"FF[step]", "PR[p1],PF[p2]" set a mode and keep
   its settings for Get_AllParametersInExternalTrigger. */
int Set_CurrentStatusInExternalTrigger(int hdl, int secondary, const char *value)
{
    static const char kinds[] = "AFP";
    const char *kind = value[0] ? strchr(kinds, value[0]) : NULL;
    UNIT;
    if (strcmp(value, "ML") && !kind)
        return refuse(u, NOTDEFINED);
    if (kind)
        snprintf(u->trig[kind - kinds], sizeof u->trig[0], "%s", value);
    snprintf(u->etm, sizeof u->etm, "%s", value);
    return 0;
}

int Set_PositionLimit(int hdl, int secondary, double value, double value2)
{
    UNIT;
    if (value > value2)
        return refuse(u, OUTOFRANGE);
    u->lim[0] = value, u->lim[1] = value2;
    return 0;
}

/* One "Mn:CMD=value" or "Sn:CMD=value" part of a chained command. */
static int command(int hdl, int secondary, const char *cmd, const char *val)
{
    double v = atof(val);
    const char *dot = strchr(val, '.');
    UNIT;
    if (!strcmp(cmd, "POS"))
        return move(u, v);
    if (!strcmp(cmd, "SPR")) /* steps come scaled by the opened controller's stage: 1e5 a unit, PDXR 1e4 */
        return stepBy(u, v / (strstr(units[hdl].sn2, "PDXR") ? 10000 : 100000));
    if (!strcmp(cmd, "MOVF") || !strcmp(cmd, "MOVB")) /* "steps.channel" */
        return jog(hdl, secondary, cmd[3] == 'F' ? atoi(val) : -atoi(val), dot ? atoi(dot + 1) : 0);
    if (!strcmp(cmd, "ING"))
        return Set_AnalogInputGain(hdl, secondary, v);
    if (!strcmp(cmd, "INO"))
        return Set_AnalogInputOffSet(hdl, secondary, v);
    if (!strcmp(cmd, "ETM"))
        return Set_CurrentStatusInExternalTrigger(hdl, secondary, val);
    return refuse(u, NOTDEFINED);
}

/* Runs chained commands such as "M0:POS=1.5_S1:POS=2\r" or "S2:ETM=AR\r"; returns 0 or the first
   failure. */
int Set(int hdl, const char *b, int size)
{
    char buf[512], cmd[8], val[64], *save, *part;
    int result = 0, index, r;
    snprintf(buf, sizeof buf, "%.*s", size, b);
    for (part = strtok_r(buf, "_\r\n", &save); part; part = strtok_r(NULL, "_\r\n", &save)) {
        r = sscanf(part, "%*[MS]%d:%7[A-Z]=%63s", &index, cmd, val) == 3 ? command(hdl, index, cmd, val) : -1;
        if (r && !result)
            result = r;
    }
    return result;
}
