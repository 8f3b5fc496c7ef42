/*
 * Stand-in for ECANVCI.DLL, the driver of the ECAN USB-CAN adapter, which is a device and
 * can't be had here. It is not the driver: it exports the 13 functions that src/ECANPort.cs
 * declares and plays a bus with one adapter in memory, where every frame a started channel
 * transmits comes back into that channel's receive queue.
 * Build: gcc -shared -fPIC -o ECANVCI.DLL.so stubs/ECANVCI.c -lpthread
 */
#include <pthread.h>
#include <string.h>

typedef unsigned int DWORD;
typedef unsigned short USHORT;
typedef unsigned char BYTE;

typedef struct {
    DWORD ID;
    DWORD TimeStamp;
    BYTE TimeFlag;
    BYTE SendType;
    BYTE RemoteFlag;
    BYTE ExternFlag;
    BYTE DataLen;
    BYTE Data[8];
    BYTE Reserved[3];
} CAN_OBJ;

typedef struct {
    DWORD AccCode;
    DWORD AccMask;
    DWORD Reserved;
    BYTE Filter;
    BYTE Timing0;
    BYTE Timing1;
    BYTE Mode;
} INIT_CONFIG;

typedef struct {
    USHORT hw_Version;
    USHORT fw_Version;
    USHORT dr_Version;
    USHORT in_Version;
    USHORT irq_Num;
    BYTE can_Num;
    char str_Serial_Num[20];
    char str_hw_Type[40];
    USHORT Reserved[4];
} BOARD_INFO;

typedef struct {
    DWORD ErrCode;
    BYTE Passive_ErrData[3];
    BYTE ArLost_ErrData;
} ERR_INFO;

typedef struct {
    BYTE ErrInterrupt;
    BYTE regMode;
    BYTE regStatus;
    BYTE regALCapture;
    BYTE regECCapture;
    BYTE regEWLimit;
    BYTE regRECounter;
    BYTE regTECounter;
    DWORD Reserved;
} CAN_STATUS;

typedef struct {
    DWORD ExtFrame;
    DWORD Start;
    DWORD End;
} FILTER_RECORD;

#define CHANNELS 2
#define QUEUE_MAX 10000
#define ERR_DEVICE_NOT_OPEN 0x0400

typedef struct {
    int started;
    INIT_CONFIG config;
    FILTER_RECORD filter;
    CAN_OBJ queue[QUEUE_MAX];
    int head;
    int count;
} CHANNEL;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int device_open;
static DWORD open_type;
static CHANNEL channels[CHANNELS];

static int device_ok(DWORD type, DWORD ind)
{
    return device_open && type == open_type && ind == 0;
}

static CHANNEL *channel(DWORD type, DWORD ind, DWORD can)
{
    return device_ok(type, ind) && can < CHANNELS ? &channels[can] : NULL;
}

DWORD OpenDevice(DWORD DeviceType, DWORD DeviceInd, DWORD Reserved)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    if (DeviceInd == 0 && (!device_open || DeviceType == open_type)) {
        device_open = 1;
        open_type = DeviceType;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

DWORD CloseDevice(DWORD DeviceType, DWORD DeviceInd)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    if (device_ok(DeviceType, DeviceInd)) {
        memset(channels, 0, sizeof(channels));
        device_open = 0;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

DWORD InitCAN(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd, INIT_CONFIG *InitConfig)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    CHANNEL *ch = channel(DeviceType, DeviceInd, CANInd);
    if (ch && InitConfig) {
        ch->config = *InitConfig;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

static DWORD set_started(DWORD type, DWORD ind, DWORD can, int started)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    CHANNEL *ch = channel(type, ind, can);
    if (ch) {
        ch->started = started;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

DWORD StartCAN(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd)
{
    return set_started(DeviceType, DeviceInd, CANInd, 1);
}

DWORD ResetCAN(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd)
{
    return set_started(DeviceType, DeviceInd, CANInd, 0);
}

DWORD Transmit(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd, CAN_OBJ *Send, USHORT Length)
{
    DWORD taken = 0;
    pthread_mutex_lock(&lock);
    CHANNEL *ch = channel(DeviceType, DeviceInd, CANInd);
    if (ch && ch->started && Send) {
        for (; taken < Length && ch->count < QUEUE_MAX; taken++) {
            ch->queue[(ch->head + ch->count) % QUEUE_MAX] = Send[taken];
            ch->count++;
        }
    }
    pthread_mutex_unlock(&lock);
    return taken;
}

int GetReceiveNum(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd)
{
    int num = -1;
    pthread_mutex_lock(&lock);
    CHANNEL *ch = channel(DeviceType, DeviceInd, CANInd);
    if (ch)
        num = ch->count;
    pthread_mutex_unlock(&lock);
    return num;
}

DWORD Receive(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd, CAN_OBJ *Receive, DWORD Length, DWORD WaitTime)
{
    DWORD got = 0;
    pthread_mutex_lock(&lock);
    CHANNEL *ch = channel(DeviceType, DeviceInd, CANInd);
    if (ch && Receive) {
        for (; got < Length && ch->count > 0; got++) {
            Receive[got] = ch->queue[ch->head];
            ch->head = (ch->head + 1) % QUEUE_MAX;
            ch->count--;
        }
    }
    pthread_mutex_unlock(&lock);
    return got;
}

DWORD ClearBuffer(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    CHANNEL *ch = channel(DeviceType, DeviceInd, CANInd);
    if (ch) {
        ch->head = 0;
        ch->count = 0;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

DWORD ReadCanStatus(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd, CAN_STATUS *Status)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    CHANNEL *ch = channel(DeviceType, DeviceInd, CANInd);
    memset(Status, 0, sizeof(*Status));
    if (ch) {
        Status->regMode = ch->config.Mode;
        Status->regStatus = ch->started;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

DWORD ReadErrInfo(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd, ERR_INFO *Err)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    memset(Err, 0, sizeof(*Err));
    if (channel(DeviceType, DeviceInd, CANInd))
        ok = 1;
    else
        Err->ErrCode = ERR_DEVICE_NOT_OPEN;
    pthread_mutex_unlock(&lock);
    return ok;
}

DWORD ReadBoardInfo(DWORD DeviceType, DWORD DeviceInd, BOARD_INFO *Info)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    memset(Info, 0, sizeof(*Info));
    if (device_ok(DeviceType, DeviceInd)) {
        Info->can_Num = CHANNELS;
        strcpy(Info->str_Serial_Num, "STANDIN0");
        strcpy(Info->str_hw_Type, "ECANVCI stand-in");
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

DWORD SetReference(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd, DWORD RefType, FILTER_RECORD *Data)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    CHANNEL *ch = channel(DeviceType, DeviceInd, CANInd);
    if (ch && Data) {
        ch->filter = *Data;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

DWORD GetReference(DWORD DeviceType, DWORD DeviceInd, DWORD CANInd, DWORD RefType, FILTER_RECORD *Data)
{
    DWORD ok = 0;
    pthread_mutex_lock(&lock);
    CHANNEL *ch = channel(DeviceType, DeviceInd, CANInd);
    if (ch && Data) {
        *Data = ch->filter;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}
