/* Stand-in for the Mac host's native screen-capture library (libprxcapturing): a device.
   It "captures" a synthetic 32-bit screen of W x H pixels behind an 8-byte header
   ('P','X', width, height as little-endian 16-bit, image type, quality) and hands it out in
   chunks no larger than the screen buffer size given at begin. */
#include <stdbool.h>
#include <string.h>

enum { OP_NONE, OP_ERROR, OP_CHECKPOINT, OP_SCREEN_DATA, OP_SCREEN_COMPLETED };
enum { ERR_NONE = 0, ERR_SYSTEM = 1001, ERR_CAPTURING = 1002, ERR_CLOSED = 1003, BAD_PARAMS = 1004 };
enum { W = 32, H = 24, HDR = 8, FRAME = HDR + W * H * 4 };

static unsigned char frame[FRAME];
static int running, buffer_size, sent, last_error = ERR_CLOSED, frames, input_bytes;
static bool screensaver_active;

static void render(int image_type, int quality)
{
    unsigned char hdr[HDR] = { 'P', 'X', W, 0, H, 0, (unsigned char)image_type, (unsigned char)quality };
    memcpy(frame, hdr, HDR);
    for (int i = 0; i < W * H; i++) {
        unsigned char *p = frame + HDR + i * 4;
        p[0] = (unsigned char)(i % W * 8); p[1] = (unsigned char)(i / W * 8); p[2] = (unsigned char)(frames * 16 + input_bytes); p[3] = 0xff;
    }
    frames++;
    sent = 0;
}

int prxcap_begin(int screen_buffer_size, int image_type, int quality, bool wake_screen, bool console_session)
{
    if (screen_buffer_size <= 0 || quality < 0 || quality > 100)
        return last_error = BAD_PARAMS;
    if (wake_screen)
        screensaver_active = false;
    buffer_size = screen_buffer_size;
    running = 1;
    render(image_type, quality);
    return last_error = ERR_NONE;
}

int prxcap_profile(int image_type, int quality, bool console_session)
{
    if (!running)
        return last_error = ERR_CLOSED;
    if (quality < 0 || quality > 100)
        return last_error = BAD_PARAMS;
    render(image_type, quality);
    return ERR_NONE;
}

int prxcap_read(unsigned char *buffer, int space_avail, int *data_read)
{
    *data_read = 0;
    if (!running) { last_error = ERR_CLOSED; return OP_ERROR; }
    if (sent == FRAME) return OP_SCREEN_COMPLETED;
    int n = FRAME - sent;
    if (n > space_avail) n = space_avail;
    if (n > buffer_size) n = buffer_size;
    memcpy(buffer, frame + sent, n);
    sent += n;
    *data_read = n;
    return OP_SCREEN_DATA;
}

int prxcap_process(const unsigned char *message, int size, int header_size)
{
    if (!running) return last_error = ERR_CLOSED;
    if (size < header_size) return last_error = BAD_PARAMS;
    input_bytes += size - header_size;
    return ERR_NONE;
}

void prxcap_refresh(void) { if (running) render(frame[6], frame[7]); }
int prxcap_protocol(void) { return running ? frame[6] : 0; } /* the image type in use */
int prxcap_lasterror(void) { return last_error; }
void prxcap_end(void) { running = 0; last_error = ERR_CLOSED; }
void prxcap_setscreensaveractive(bool active, bool ispreloginsession) { screensaver_active = active; }
