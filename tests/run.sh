#!/bin/bash
# Builds the updater and the stand-in program, serves a folder with stubs/host.py
# and runs updater.exe under Mono in a folder of its own, as a user does.
cd "$(dirname "$0")/.."
T=$(mktemp -d)
dotnet build src -nologo -v q -o "$T/updater" && dotnet build stubs/binder -nologo -v q -o "$T/binder" || exit 1
PORT=${PORT:-8765}
python3 stubs/host.py "$PORT" "$T/served" 2> /dev/null &
HOST=$!
trap 'kill $HOST; rm -rf "$T"' EXIT
mkdir "$T/served" "$T/run1" "$T/run2"
for i in $(seq 50); do (echo > "/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break; sleep 0.1; done
export UPDATER_RAW_URL=http://127.0.0.1:$PORT
passed=0
failed=0
check()
{
    if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi
}
has()
{
    grep -qxF "$1" <<< "$out"
}

# Run 1: nothing served, empty folder.
out=$(cd "$T/run1" && mono "$T/updater/updater.exe" 2>&1)
exe=$(sed -n 's/^Ошибка: \(.*\) не найден\.$/\1/p' <<< "$out")
check "run 1 ends with the exe not found" '[ -n "$exe" ] && [ "$(tail -n 1 <<< "$out")" = "Ошибка: $exe не найден." ]'
for f in "$exe" Newtonsoft.Json.dll WindowsInput.dll binder.json; do
    check "run 1: $f not given" 'has "Не удалось получить $f с GitHub."'
done

# Run 2: the exe is new, binder.json changed, Newtonsoft.Json.dll the same, WindowsInput.dll not served.
cp "$T/binder/binder.exe" "$T/served/$exe"
echo new > "$T/served/binder.json"
echo same > "$T/served/Newtonsoft.Json.dll"
echo old > "$T/run2/binder.json"
cp "$T/served/Newtonsoft.Json.dll" "$T/run2/"
touch -d 2000-01-01 "$T/run2/Newtonsoft.Json.dll"
echo own > "$T/run2/WindowsInput.dll"
out=$(cd "$T/run2" && mono "$T/updater/updater.exe" 2>&1)
check "run 2 installs the exe" 'has "Установка $exe..." && has "$exe установлен." && cmp -s "$T/served/$exe" "$T/run2/$exe"'
check "run 2 updates binder.json" 'has "Обновление binder.json..." && has "binder.json обновлён." && [ "$(cat "$T/run2/binder.json")" = new ]'
check "run 2 keeps the current dll" 'has "Newtonsoft.Json.dll — актуален." && [ "$(stat -c %Y "$T/run2/Newtonsoft.Json.dll")" = "$(date -d 2000-01-01 +%s)" ]'
check "run 2 keeps a dll not served" 'has "Не удалось получить WindowsInput.dll с GitHub." && [ "$(cat "$T/run2/WindowsInput.dll")" = own ]'
check "run 2 starts the exe in its folder" 'has "Запуск $exe..." && has "Заглушка запущена в $(cd "$T/run2" && pwd -P)"'

# Run 3: binder.json can't be written, as a folder stands in its place.
mkdir -p "$T/run3/binder.json"
out=$(cd "$T/run3" && mono "$T/updater/updater.exe" 2>&1)
check "run 3 reports the failed write and starts the exe" 'grep -q "^Ошибка загрузки binder.json: " <<< "$out" && has "Заглушка запущена в $(cd "$T/run3" && pwd -P)"'

[ $failed = 0 ] || echo "$out"
echo "$passed passed, $failed failed"
[ $failed = 0 ]
