# Shell functions that start, on this machine, the hosts that the back end and the tests need.
# Source it, then call the functions.

# The SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:$1, with the schemas of both parts.
start_sql_server() {
    mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe "$1" \
        002_VELVOLIOAlviRia/Schema/AlviRia.sql 001_zenriFen/Schema/LabelPrinter.sql &
    SQL_SERVER_PID=$!
    for _ in $(seq 1 100); do
        kill -0 "$SQL_SERVER_PID" && (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "SQL Server stand-in did not start" >&2
    return 1
}

# The label printer: cupsd and a cups-pdf queue named LabelPDF; each printed page lands as a PDF
# in ~/PDF of the printing user.
start_label_printer() {
    pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
    for _ in $(seq 1 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
    lpadmin -p LabelPDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
}

# Redis on 127.0.0.1:6380, keeping nothing on disk.
start_redis() {
    redis-server --bind 127.0.0.1 --port 6380 --save "" --appendonly no --daemonize yes >/dev/null
}

# An SMTP server on 127.0.0.1:2525 that keeps each message it gets in the Maildir $1, and an FTP
# server on 127.0.0.1:2121 whose user "labels" (password "labels") writes into $2.
start_mail_and_ftp() {
    mkdir -p "$1/tmp" "$1/new" "$1/cur"
    /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$1" &
    MAIL_PID=$!
    /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d "$2" -u labels -P labels >/dev/null 2>&1 &
    FTP_PID=$!
    for port in 2525 2121 6380; do
        for _ in $(seq 1 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
    done
}
